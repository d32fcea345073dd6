/*
 * Extension method that expands {petNameN} tokens, where N is an integer pet id, into pet names.
 * It scans left to right and copies the text between tokens into a builder.
 */
using System;
using System.Text;

public static class Macros
{
	public const string PET_NAME = "{petName}";
	private const string PET_NAME_ID = "{petName";

	public static string Pet(this string input)
	{
		if (string.IsNullOrEmpty(input))
		{
			return input;
		}
		var b = new StringBuilder(input.Length);
		var startCursor = 0;
		while (true)
		{
			var startPetNamePos = input.IndexOf(PET_NAME_ID, startCursor, StringComparison.Ordinal);
			if (startPetNamePos < 0)
			{
				break;
			}
			var idPos = startPetNamePos + PET_NAME_ID.Length;
			var endIdPos = input.IndexOf("}", idPos, StringComparison.Ordinal);
			if (endIdPos < 0)
			{
				break;
			}
			var idStr = input.Substring(idPos, endIdPos - idPos);
			int petId;
			// A non-numeric id, including the bare {petName} key that LocaleManager handles, makes
			// the method return the original input with no token replaced.
			if (int.TryParse(idStr, out petId))
			{
				b.Append(input.Substring(startCursor, startPetNamePos - startCursor));
				var petName = UserData.Instance.pets.GetName(petId);
				// Falls back from the player's pet name to the library default, then to a
				// generated label: id 3 with neither gives Pet-3.
				if (string.IsNullOrEmpty(petName))
				{
					var petLibItem = PetLibrary.Instance.GetItem(petId);
					if (petLibItem != null)
					{
						petName = petLibItem.defaultName;
					}
					else
					{
						petName = string.Format("Pet-{0}", petId);
					}
				}
				if (!string.IsNullOrEmpty(petName))
				{
					b.Append(petName);
				}
				startCursor = endIdPos + 1;
			}
			else
			{
				return input;
			}
		}
		b.Append(input.Substring(startCursor));
		return b.ToString();
	}
}
