/*
 * Exposes the fields of a wrapped Record as bindable properties. Getters and setters take the
 * calling property's name through CallerMemberName and use it as the field key, so a property
 * needs no string of its own. Each setter writes to the Record and raises PropertyChanged only
 * when the new value differs from the stored one.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Shared.Database;

namespace Shared.Views
{
  public abstract class AbstractViewModel : INotifyPropertyChanged
  {
    public Record Record;
    public event PropertyChangedEventHandler PropertyChanged;

    public AbstractViewModel(Record record)
    {
      this.Record = record;
    }

    protected virtual void OnPropertyChanged(string propertyName) //ON SETTER CHANGE
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public Record GetRecord()
    {
      return Record;
    }

    /// <summary>
    /// The field is read under the name of the calling property, so a property named Owner reads
    /// the Record field "Owner".
    /// </summary>
    protected Record GetPropertyRelation([CallerMemberName] string propertyName = null)
    {
      return Record.GetRelationValue(propertyName);
    }

    protected string GetPropertyText([CallerMemberName] string propertyName = null)
    {
      return Record.GetTextValue(propertyName, "");
    }

    protected int GetPropertyNumber([CallerMemberName] string propertyName = null)
    {
      return Record.GetNumberValue(propertyName, 0);
    }

    protected bool GetPropertyBool([CallerMemberName] string propertyName = null)
    {
      return Record.GetBoolValue(propertyName, false);
    }

    /// <summary>
    /// A missing text field reads as "", so setting "" on it neither writes nor notifies.
    /// </summary>
    protected void SetProperty(string value, [CallerMemberName] string propertyName = null)
    {
      if (Record.GetTextValue(propertyName, "") != value)
      {
        Record.SetValue(propertyName, value);
        OnPropertyChanged(propertyName);
      }
    }

    /// <summary>
    /// A missing number field reads as 0, so setting 0 on it is a no-op.
    /// </summary>
    protected void SetProperty(int value, [CallerMemberName] string propertyName = null)
    {
      if (Record.GetNumberValue(propertyName, 0) != value)
      {
        Record.SetValue(propertyName, value);
        OnPropertyChanged(propertyName);
      }
    }

    /// <summary>
    /// A missing bool field reads as false, so setting false on it changes nothing and raises no
    /// event.
    /// </summary>
    protected void SetProperty(bool value, [CallerMemberName] string propertyName = null)
    {
      if (Record.GetBoolValue(propertyName, false) != value)
      {
        Record.SetValue(propertyName, value);
        OnPropertyChanged(propertyName);
      }
    }

    public string Id
    {
      get
      {
        return Record.Id;
      }
    }

    /// <summary>
    /// Stored in the Record under the key "IsPreDefined", because the accessors pass no explicit
    /// name.
    /// </summary>
    public bool IsPreDefined
    {
      get
      {
        return GetPropertyBool();
      }
      set
      {
        SetProperty(value);
      }
    }
  }
}
