/*
 * Provides a command station without hardware. Creating one opens the shared Control window, and
 * speed and direction changes, CV reads and writes, and turnout 22 are passed on to that window.
 * Start only waits 500 ms and reports success, and power and function calls do nothing.
 */
using Shared.Database;
using Shared.Zentralen.Events;
using System.Threading.Tasks;
using System.Windows.Controls;
using System;

namespace Shared.Zentralen.Dummy
{
  public class Dummy : IZentraleSpecific<Dummy>, IZentrale
  {
    private Record _settings;
    private Control _control; 

    /// <summary>
    /// Create is the only way to build an instance, since the constructor is private.
    /// </summary>
    public static Dummy Create(Record settings) => new Dummy(settings);

    private Dummy(Record settings)
    {
      _settings = settings;
      // GetInstance returns the existing window if there is one, so a second Dummy reuses the
      // first window, which still refers to the first Dummy.
      _control = Control.GetInstance(this, _settings);
      _control.Show();
    }

    public event EventHandler<bool> ConnectionStateChange;
    event EventHandler<ConnectionStateChangeArgs> IZentrale.ConnectionStateChange
    {
      add
      {
        throw new NotImplementedException();
      }

      remove
      {
        throw new NotImplementedException();
      }
    }
    public event EventHandler<bool> PowerStateChange;
    event EventHandler<PowerStateChangeArgs> IZentrale.PowerStateChange
    {
      add
      {
        throw new NotImplementedException();
      }

      remove
      {
        throw new NotImplementedException();
      }
    }
    public event EventHandler<TrainDirectionChangeArgs> TrainDirectionChange;
    public event EventHandler<TrainSpeedChangeArgs> TrainSpeedChange;
    public event EventHandler<TrainFunctionChangeArgs> TrainFunctionChange;
    public event EventHandler<TurnoutChangedArgs> TurnoutChanged;

    public void BuildConfigForm(Panel panel)
    {
      //nothing to do
    }

    public async Task<bool> Start()
    {
      await Task.Delay(500); 
      return true;
    }

    public Task<bool> Stop()
    {
      throw new NotImplementedException();
    }

    public string GetId()
    {
      return _settings.Id;
    } 

    /// <summary>
    /// ReadCV finishes only when the window answers, and for an unknown CV that waits for the
    /// user's input.
    /// </summary>
    public async Task<ConfigurationVariable> ReadCV(int cv)
    {
      return await Control.GetInstance(null).RespondCvRead(cv);
    }

    /// <summary>
    /// The value is stored in the window, and the result is always true.
    /// </summary>
    public async Task<bool> WriteCV(ConfigurationVariable cv)
    {
      Control.GetInstance(null).RespondCvWrite(cv);
      return true;
    }

    public Task<bool> POM(int adresse, ConfigurationVariable cv)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// The address is not used, so the window simulates a single train.
    /// </summary>
    public async Task SetTrainSpeed(int adresse, int speed)
    {
      Logger.LogInfo(this, $"SetTrainSpeed({speed})");
      await _control.SetTrainSpeed(speed);
    }

    public async Task SetTrainDirection(int Adresse, bool forward)
    {
      Logger.LogInfo(this, $"SetTrainDirection({forward})");
      _control.SetTrainDirection(forward);
    }

    public async Task SetTrainFunction(int Adresse, int functionNumber, bool state)
    {
      
    }

    /// <summary>
    /// Switching turnout 22 resends the state of all five sensors. Other turnouts and the closed
    /// flag are ignored.
    /// </summary>
    public void SwitchTurnout(int turnoutNumber, bool closed)
    {
      if(turnoutNumber == 22)
      {
        _control.SendSensorStatus();
      }

    }

    public void PowerOn()
    {
      
    }

    public void PowerOff()
    {
      
    }
  }
}
