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
				// A new item is saved first, so the booking refers to its Id.
				if (gegenstand.Id == "")
					await Database.SaveRecord(gegenstand);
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

		/// <summary>
		/// Moves a quantity of an item from one place to another (Umlagern); returns false and moves
		/// nothing when the first place holds less.
		/// </summary>
		public static async Task<bool> GegenstandUmlagern(Record gegenstand, string von, string nach, int menge)
		{
			if (!await GegenstandAuslagern(gegenstand, von, menge))
				return false;
			await GegenstandEinlagern(gegenstand, nach, menge);
			return true;
		}

		/// <summary>
		/// Builds a 13-digit code: "2", the value padded to 11 digits, then the check digit.
		/// Example: 688 → "200000000688" + "8". Values with more than 11 digits would give a
		/// longer, invalid code.
		/// </summary>
		public static string GenerateEan13(int value)
		{
			// 1. Base 12 digits → 2 + 11 digits (filled up with zeros+) = 12 digits (last digit is checksum)
			string ean12 = "2" + value.ToString().PadLeft(11, '0');

			// 2. Checksum
			int checksum = CalculateEan13Checksum(ean12);

			return ean12 + checksum.ToString();
		}
		/// <summary>
		/// Weights digits 1,3,1,3… from the left and returns the digit that lifts the sum to a
		/// multiple of 10. For "200000000688": 2 + 6×3 + 8 + 8×3 = 52, result
		/// 8.
		/// </summary>
		private static int CalculateEan13Checksum(string ean12)
		{
			int sum = 0;
			for (int i = 0; i < 12; i++)
			{
				int digit = int.Parse(ean12[i].ToString());
				sum += (i % 2 == 0) ? digit : digit * 3; // even → ×1, odd → ×3
			}
			return (10 - (sum % 10)) % 10; // modulo 10
		}

		public static void FocusField(TextBox field)
		{
			field.Focus();
			field.CaretIndex = field.Text.Length;
		}
	}
}
