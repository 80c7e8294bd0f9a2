/*
 * Event data carrying two records, Monitor and View, set once in the constructor.
 */
using System;
using Shared.Database;

namespace ESTW.Bedienplatz.View;

public class ViewChangedEventArgs : EventArgs
{
    public Record Monitor { get; }
    public Record View { get; }

    public ViewChangedEventArgs(Record monitor, Record view)
    {
        Monitor = monitor;
        View = view;
    }
}
