/*
 * A single window that stands in for a command station. It keeps CV values as DummyCV records,
 * shown as editable text boxes, and answers the CV reads and writes that Dummy forwards to it. It
 * also sends sensor reports through SensorenManager and simulates a train moving across sensors 1
 * to 5. Stored CVs are loaded when the window loads, and the config and all CVs are saved on
 * closing. A read of an unknown CV waits until the user enters a value and presses the write
 * button, which completes cvEnterCompletionSource.
 */
using Shared.Database;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Task = System.Threading.Tasks.Task;

namespace Shared.Zentralen.Dummy
{
  public partial class Control : FormWindow
  {
    private Dummy _zentrale;
    private readonly System.Windows.Media.Brush _originalBrush;
    private static Control _instance;
    /// <summary>
    /// Maps each CV number to the record that holds its value, and backs both the text boxes and
    /// the answers to reads.
    /// </summary>
    private Dictionary<int, Record> _cvs = new Dictionary<int, Record>();
    public TaskCompletionSource<bool> cvEnterCompletionSource;
    private Button _lastButton;
    /// <summary>
    /// The sensor the simulated train is at. Reports use sensors 1 to 5, and a run leaves it at 6
    /// or 0 when it passes the last one.
    /// </summary>
    private int _activeSensor = 1;
    /// <summary>
    /// The run in progress. Cancelling it makes the loop in FahreZug stop at its next check.
    /// </summary>
    private TaskCompletionSource<bool> _fahrt;
    /// <summary>
    /// The last speed that started or restarted a run. It is reset to 0 when a run is stopped.
    /// </summary>
    private int _speed;
    private bool Vorwaerts = true;

    private Control(Dummy zentrale, Record zentraleConfig) : base(null)
    {
      InitializeComponent();
      _zentrale = zentrale;
      record = zentraleConfig;

      // Places the window at the top right of the work area, 40 px below its top edge.
      WindowStartupLocation = WindowStartupLocation.Manual;
      var workingArea = SystemParameters.WorkArea;

      Left = workingArea.Right - Width;
      Top = workingArea.Top + 40;

      _originalBrush = Root.Background;

      Loaded += OnLoadedLocal;

      Closing += OnClosing;
    }

    public static Control GetInstance(Dummy zentrale, Record zentraleConfig = null)
    {
      if (_instance == null)
      {
        _instance = new Control(zentrale, zentraleConfig);
      }
      return _instance;
    }

    /// <summary>
    /// Runs once per load. Each stored DummyCV record gets its own row in the CV panel and an entry
    /// in _cvs.
    /// </summary>
    protected async void OnLoadedLocal(object sender, EventArgs e)
    {
      // existierende CV werden einmal geladen
      Dictionary<string, Record> existingCV = await Database.Database.LoadRecords(DatabaseTypes.DummyCV);
      foreach (Record item in existingCV.Values)
      {
        AddCvField(item);
      } 
    }

    private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // die daten werden beim schlißen gesichert
      Database.Database.SaveRecord(this.record);
      foreach (Record cvRecord in _cvs.Values)
      {
        Database.Database.SaveRecord(cvRecord);
      }
    }

    public async void ZeigeFarbfeedback(int status, bool UseTimeout = true)
    { 
      // Status 1 turns the background green, 2 yellow and 3 coral, and any other value restores
      // the original. Without the timeout the colour stays until the next call.
      Root.Background = status switch
      {
        1 => System.Windows.Media.Brushes.LightGreen,
        2 => System.Windows.Media.Brushes.Yellow,
        3 => System.Windows.Media.Brushes.LightCoral,
        _ => _originalBrush
      };

      if(UseTimeout)
      {
        await Task.Delay(2000);
        Root.Background = _originalBrush;
      }
    }



    private void AddCvField(Record record)
    {
      StackPanel cvStack = new StackPanel { Orientation = Orientation.Horizontal };
      cvStack.Margin = new Thickness(0, 8, 16, 4);

      var label = new Label
      {
        Content = $"CV {record.GetTextValue("CV")}:",
        VerticalAlignment = System.Windows.VerticalAlignment.Center,
        FontSize = 12,
        Margin = new Thickness(0, 0, 8, 0)
      };

      var input = new TextBox
      {
        MinWidth = 60,
        FontSize = 12,
        Name = "InputCV" + record.GetTextValue("CV"),
      };

      // The path "[Value]" binds to the Record's indexer with the key "Value". With TwoWay and the
      // PropertyChanged trigger, every keystroke is written back to the record.
      Binding binding = new Binding
      {
        Source = record,
        Path = new PropertyPath("[Value]"),
        Mode = System.Windows.Data.BindingMode.TwoWay,
        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
      };
      input.SetBinding(TextBox.TextProperty, binding);

      cvStack.Children.Add(label);
      cvStack.Children.Add(input);
      CvWrapPanel.Children.Add(cvStack);
      // The row is registered under its numeric CV, which RespondCvRead and SaveCV use as the
      // lookup key.
      _cvs[record.GetNumberValue("CV")] = record;
    }

    public async Task<ConfigurationVariable> RespondCvRead(int cv)
    {
      // In "manuell" mode the user confirms each read first, and answering No returns null without
      // any lookup.
      if(record.GetTextValue("Mode") == "manuell")
      {
        MessageBoxResult result = MessageBox.Show($"CV {cv} beantworten?", "Abfrage", MessageBoxButton.YesNo);
        if(result == MessageBoxResult.No)
        {
          return null;
        }
      }
      // An unknown CV is prefilled in the input, the window turns yellow, and the read waits here
      // until BtnWriteCVClick completes the source.
      if (!_cvs.ContainsKey(cv))
      {
        InputCV.Text = cv.ToString();
        InputValue.Focus();
        this.Focus();

        ZeigeFarbfeedback(2, false);

        // aufs öffnen der CV warten
        cvEnterCompletionSource = new TaskCompletionSource<bool>();
        await cvEnterCompletionSource.Task;
      }

      // Checked again because the button may have saved a different CV or no value at all, and in
      // that case the read returns null. For example, a read of CV 29 where the user types 6 and
      // clicks saves CV 29 and returns (29, 6).
      if(_cvs.ContainsKey(cv))
      {
        Logger.LogInfo(this, $"CV {cv} : {_cvs[cv].GetNumberValue("Value", 0)}");
        return new ConfigurationVariable(cv, _cvs[cv].GetNumberValue("Value", 0));
      }
      
      return null;
    }

    public void RespondCvWrite(ConfigurationVariable cv)
    {
      SaveCV(cv.CV, cv.Value);
    }

    /// <summary>
    /// A new CV gets a record that is saved at once and shown as a new row. An existing one is only
    /// changed in memory and is saved on closing or by Speichern_Click.
    /// </summary>
    private void SaveCV(int cv, int value)
    {
      if (!_cvs.ContainsKey(cv))
      {
        Record cvRecord = new Record(DatabaseTypes.DummyCV);
        cvRecord.SetValue("CV", cv);
        cvRecord.SetValue("Value", value);

        Database.Database.SaveRecord(cvRecord);

        AddCvField(cvRecord);
      }
      else
      {
        _cvs[cv].SetValue("Value", value);
      }
    }

    private void BtnWriteCVClick(object sender, RoutedEventArgs e)
    {
        // An empty value skips saving but still releases a waiting read. Text that is not a number
        // is not saved either.
        if (InputValue.Text != "" && int.TryParse(InputCV.Text, out int cvNummer) && int.TryParse(InputValue.Text, out int cvWert))
        {
          SaveCV(cvNummer, cvWert);
        }

        if (cvEnterCompletionSource != null)
        {
          // TrySetResult tolerates an already completed source, so further clicks after an
          // answered read do not throw.
          cvEnterCompletionSource.TrySetResult(true);
        }

    }

    private void Speichern_Click(object sender, RoutedEventArgs e)
    {
      foreach(Record record in _cvs.Values)
      {
        Database.Database.SaveRecord(record);
      }
    }

    /// <summary>
    /// The Tag holds the sensor number, and a Content equal to the Tag means the button is
    /// inactive. Activating adds " Aktiv", makes it the train's sensor and reports it occupied,
    /// while deactivating restores the label and reports it free.
    /// </summary>
    private void ToggleButton(Button btn)
    {
      if (btn.Tag.ToString() == btn.Content.ToString())
      {
        btn.Content = btn.Content + " Aktiv";
        _activeSensor = int.Parse(btn.Tag.ToString());
        SensorenManager.SensorMeldung(_zentrale, btn.Tag.ToString(), true);
      }
      else
      {
        btn.Content = btn.Tag.ToString();
        SensorenManager.SensorMeldung(_zentrale, btn.Tag.ToString(), false);
      }
    }

    /// <summary>
    /// Turning off the previous button first keeps only one sensor active. Clicking the active
    /// button again turns it off and then on, so it stays active and sends a free report followed
    /// by an occupied one.
    /// </summary>
    private void SetSensor_Click(object sender, RoutedEventArgs e)
    {
      if( _lastButton != null)
      {
        ToggleButton(_lastButton);
      }

      ToggleButton((Button)sender);

      _lastButton = (Button)sender;
    }

    /// <summary>
    /// Reports all five sensors, with only the one at _activeSensor occupied.
    /// </summary>
    public void SendSensorStatus()
    {
      SensorenManager.SensorMeldung(_zentrale, "1", _activeSensor == 1);
      SensorenManager.SensorMeldung(_zentrale, "2", _activeSensor == 2);
      SensorenManager.SensorMeldung(_zentrale, "3", _activeSensor == 3);
      SensorenManager.SensorMeldung(_zentrale, "4", _activeSensor == 4);
      SensorenManager.SensorMeldung(_zentrale, "5", _activeSensor == 5);
    }

    private void SetSensor1bis5_Click(object sender, RoutedEventArgs e)
    {
      SendSensorStatus();
    }

    public void SetTrainDirection(bool direction)
    {
      Logger.LogInfo(this, $"SetTrainDirection {direction}");
      Vorwaerts = direction;
      btnFahrrichtungvorwärts.Background = Vorwaerts ? System.Windows.Media.Brushes.Yellow : System.Windows.Media.Brushes.LightGray;
      btnFahrrichtungRückwärts.Background = !Vorwaerts ? System.Windows.Media.Brushes.Yellow : System.Windows.Media.Brushes.LightGray;
    }

    /// <summary>
    /// Both buttons drive address 3 at speed 10 through the Dummy, which calls back into this
    /// window. If the speed was not already 10, that call starts a run, and the FahreZug that
    /// follows cancels it and starts a fresh one.
    /// </summary>
    private void btnFahrrichtungRückwärts_Click(object sender, RoutedEventArgs e)
    {
      _zentrale.SetTrainDirection(3, false);
      _zentrale.SetTrainSpeed(3, 10);
      FahreZug();
    }
    private void btnFahrrichtungvorwärts_Click(object sender, RoutedEventArgs e)
    {
      _zentrale.SetTrainDirection(3, true);
      _zentrale.SetTrainSpeed(3, 10);
      FahreZug();
    }

    /// <summary>
    /// Any earlier run is cancelled before a new one starts, so only one loop moves the train.
    /// Going forward, each step marks the current sensor occupied and the previous one free, waits
    /// 2020 ms, then advances unless cancelled. Starting at 3, it reports 3, 4 and 5 and ends with
    /// _activeSensor at 6. Going backward it counts down and stops at 0.
    /// </summary>
    private async void FahreZug()
    {
      try
      {
        _fahrt?.TrySetCanceled();
        TaskCompletionSource<bool> fahrt = new TaskCompletionSource<bool>();
        _fahrt = fahrt;
        Logger.LogInfo(this, $"_activeSensor IS currentliy : {_activeSensor} : {Vorwaerts}");
        if (Vorwaerts)
        {
          while (_activeSensor <= 5 && !fahrt.Task.IsCanceled)
          {
            Logger.LogInfo(this, $"_activeSensor(1): {_activeSensor} : {Vorwaerts}");
            SensorenManager.SensorMeldung(_zentrale, _activeSensor.ToString(), true);
            SensorenManager.SensorMeldung(_zentrale, (_activeSensor - 1).ToString(), false);
            await Task.Delay(2020);
            // A run cancelled during the wait keeps the train at the sensor where it stopped.
            if (!fahrt.Task.IsCanceled)
            {
              _activeSensor = _activeSensor + 1;
            }
          }
          Logger.LogInfo(this, $"_activeSensor(3): {_activeSensor} : {Vorwaerts}");
        }
        else
        {
          while (_activeSensor > 0 && !fahrt.Task.IsCanceled)
          {
            Logger.LogInfo(this, $"_activeSensor(2): {_activeSensor} : {Vorwaerts}");
            SensorenManager.SensorMeldung(_zentrale, _activeSensor.ToString(), true);
            SensorenManager.SensorMeldung(_zentrale, (_activeSensor + 1).ToString(), false);
            await Task.Delay(2020);
            if (!fahrt.Task.IsCanceled)
            {
              _activeSensor = _activeSensor - 1;
            }
          }
          Logger.LogInfo(this, $"_activeSensor(4): {_activeSensor} : {Vorwaerts}");
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Speed 0 cancels a running trip, and the returned task finishes 2 s later. A positive speed
    /// that differs from the last one restarts the run. An unchanged speed, a negative speed, or 0
    /// with no run does nothing.
    /// </summary>
    public async Task SetTrainSpeed(int speed)
    {
      if(_fahrt != null && speed == 0)
      {
        Logger.LogInfo(this, "Fahrt anhalten");
        _speed = 0;
        // bremsen
        _fahrt.TrySetCanceled();
        await Task.Delay(2000);
      }
      else if(speed > 0 && _speed != speed)
      {
        Logger.LogInfo(this, $"Fahrt fortsetzen (ist {_speed} != {speed} soll)");
        _speed = speed;
        FahreZug();
      }
    }

    /// <summary>
    /// The button's Tag holds the speed to set for address 3.
    /// </summary>
    private void btnSetSpeed_Click(object sender, RoutedEventArgs e)
    {
      Button btn = (Button) sender;
      _zentrale.SetTrainSpeed(3, int.Parse(btn.Tag.ToString()));
    }
  }
}
