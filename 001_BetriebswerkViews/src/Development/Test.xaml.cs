/*
 * Opens a small development window for one locomotive: it loads the loco, puts the record id in
 * the title, connects the command stations on load and closes itself if that fails.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Betriebswerk.Views.Loks.Tools;
using Shared;

namespace Betriebswerk.Views.Development;

public partial class Test : LokMessen
{
    private Dictionary<int,Dictionary<bool, int>> _km_to_fahrstufe;

    private List<Button> _buttons = new();
    private Test(Window owner, string lok=null) : base(owner)
    {
        InitializeComponent();
        Loaded += OnLoadedLocal;
    }

    /// <summary>
    /// InitLok runs before the modal dialog opens, so the title can use the record id.
    /// </summary>
    public static async void ShowDialog(Window owner, string lok=null)
    {

        var window = new Test(owner);
        await window.InitLok(lok);

        window.Title = "Probefahrt Lok " + window.vehicle.GetRecord()?.Id;
        window.ShowDialog();
    }

    /// <summary>
    /// A measuring system without a callback: it only tracks the sensors and drives the vehicle to
    /// the start or stop track.
    /// </summary>
    protected override async Task InitMesssystem()
    {
        Messsystem = new Loks.Tools.Messsysteme.Callback(this, _zentraleFahren, _zentraleRueckmelden, null, vehicle);
        await Messsystem.InitMesssystem();
    }

    private async void OnLoadedLocal(object sender, EventArgs e)
    {
        // A false result from InitZentralen closes the window right after it loads.
        if (await InitZentralen()==false)
        {
            Close();
        }
    }
}
