/*
 * Base class for locomotive measurement windows: each subclass builds its own measurement system
 * in InitMesssystem, and GetFahrstufe returns the current speed step, which is 0 unless
 * overridden.
 */
using Betriebswerk.Views.Loks.Tools.Messsysteme;
using Shared;
using Shared.TrainControl.RollingStock;
using Shared.Zentralen;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Betriebswerk.Views.Loks.Tools
{

    public abstract class LokMessen : LokBase, IMessview
    {
        protected Messsysteme.Base Messsystem;
        protected LokMessen(Window owner) : base(owner)
        {
        }
        protected abstract Task InitMesssystem();
        public virtual int GetFahrstufe()
        {
            return 0;
        }
    }
}
