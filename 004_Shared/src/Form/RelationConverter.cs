/*
 * Turns a stored related-record key into display text for WPF bindings: it loads the record of the
 * configured type, then formats it with the supplied delegate.
 */
using Shared.Database;
using System.Globalization;
using System.Windows.Data;

namespace Shared.Form {
  public class RelationConverter : IValueConverter {
    private string _type;
    private Func<Record, string> _formatRecord;
    public RelationConverter(string type, Func<Record, string> formatRecord) {
      _type = type;
      _formatRecord = formatRecord;
    }
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // Null or empty keys give empty text without querying the database.
      if (value == null || (value as string) == "") {
        return string.Empty;
      }
      // The load runs on the thread pool and the caller blocks until it finishes.
      Record? record = Task.Run(async () => await Database.Database.LoadRecord(_type, value.ToString() ?? "", false))
        .Result;
      return _formatRecord.Invoke(record!);
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      // The value is returned unchanged, so edited text is not turned back into a key.
      return value;
    }
  }
}
