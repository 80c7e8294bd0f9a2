using Shared.Database;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Betriebswerk.Views.Lager
{
	public static class Helper
	{
		/// <summary>
		/// The relation key is "Einlagerung-" plus the place id, e.g. "Einlagerung-Regal#4"; the id
		/// must contain '#' to split into type and number when a new booking is made.
		/// </summary>
		public static async Task GegenstandEinlagern(Record gegenstand, string lagerort, int menge)
		{
			Record? einlagerung = gegenstand.GetRelationValue("Einlagerung-" + lagerort);
			if (einlagerung == null)
			{
				einlagerung = new Record("Einlagerung");
				einlagerung.SetValue("Gegenstand", new LazyRecord("Gegenstand", gegenstand.Id, ""));
				string[] teile = lagerort.Split("#");
				einlagerung.SetValue("Lagerort", new LazyRecord(teile[0], teile[1], ""));
			}

			// A missing quantity counts as 0, so the first booking of 5 gives 5.
			einlagerung.SetValue("Menge", einlagerung.GetNumberValue("Menge", 0) + menge);
			// The booking is saved before the item so the item references a stored record.
			await Database.SaveRecord(einlagerung);
			gegenstand.SetValue("Einlagerung-" + lagerort, einlagerung);
			await Database.SaveRecord(gegenstand);
			Console.WriteLine($"Einlagerung({einlagerung.Id}) gespeichert - Neuer Bestand: {einlagerung.GetNumberValue("Menge", 0)}");
		}

		/// <summary>
		/// Returns false and changes nothing when there is no booking here or it holds less than
		/// requested.
		/// </summary>
		public static async Task<bool> GegenstandAuslagern(Record gegenstand, string lagerort, int menge)
		{
			Record? einlagerung = gegenstand.GetRelationValue("Einlagerung-" + lagerort);
			if (einlagerung != null && einlagerung.GetNumberValue("Menge", 0) >= menge)
			{
				einlagerung.SetValue("Menge", einlagerung.GetNumberValue("Menge", 0) - menge);
				// A booking that reaches exactly 0 is deleted and its relation removed from the
				// item instead of being kept empty.
				if (einlagerung.GetNumberValue("Menge", 0) == 0)
				{
					await Database.DeleteRecord(einlagerung);
					gegenstand.RemoveValue("Einlagerung-" + lagerort);
					await Database.SaveRecord(gegenstand);
					Console.WriteLine("Einlagerung(" + einlagerung.Id + ") gelöscht");
				}
				else
				{
					await Database.SaveRecord(einlagerung);
					Console.WriteLine($"Einlagerung({einlagerung.Id}) gespeichert - Neuer Bestand: {einlagerung.GetNumberValue("Menge", 0)}");
				}
				return true;
			}
			return false;
		}

		public static void FocusField(TextBox field)
		{
			field.Focus();
			field.CaretIndex = field.Text.Length;
		}
	}
}
