/*
 * Defines a command station: a configuration form, start and stop, and an id. It offers ReadCV and
 * WriteCV, POM by address, train speed, direction and function commands, turnout switching, and
 * power on and off. Train and CV calls return tasks, while turnout and power calls are
 * synchronous. Changes to connection, power, train direction, speed, functions and turnouts are
 * reported through nullable events.
 */
using Shared.Zentralen.Events;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Shared.Zentralen
{
    public interface IZentrale
    {
        event EventHandler<ConnectionStateChangeArgs>? ConnectionStateChange;
        event EventHandler<PowerStateChangeArgs>? PowerStateChange;
        event EventHandler<TrainDirectionChangeArgs>? TrainDirectionChange;
        event EventHandler<TrainSpeedChangeArgs>? TrainSpeedChange;
        event EventHandler<TrainFunctionChangeArgs>? TrainFunctionChange;
        event EventHandler<TurnoutChangedArgs>? TurnoutChanged;

        void BuildConfigForm(Panel panel);

        Task<bool> Start();

        Task<bool> Stop();
        string GetId();

        Task<ConfigurationVariable> ReadCV(int cv);
        Task<bool> WriteCV(ConfigurationVariable cv);

        Task<bool> POM(int adresse, ConfigurationVariable cv);

        Task SetTrainSpeed(int adresse, int speed);
        Task SetTrainDirection(int adresse, bool forward);
        Task SetTrainFunction(int adresse, int functionNumber, bool state);

        void SwitchTurnout(int turnoutNumber, bool closed);

        void PowerOn();
        void PowerOff();
    }
}
