/*
 * Reads a tab-separated classification file into a tree of entries and filters that tree by Revit
 * category or by text. Each line gives a key, a note, a nesting level and a category id.
 * ReadOmniClassFile keeps only four-column lines and makes the first one a top-level entry.
 * ReadLines then walks the remaining lines with a shared cursor, nesting each deeper line under
 * the current entry and unwinding when the level drops. Category ids are resolved against the
 * document and collected into foundCategories once per Id. The filters return Dublicate copies of
 * the branches that lead to matches, and fall back to the unfiltered list when nothing matches.
 */
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;


namespace BelveTra.Revit.Extentions.UniformatClasificationReader
{
	public class UniformatEntry
	{
		public string Key;
		public string Note;
		/// <summary>
		/// Nesting depth read from the third column; it is 0 when that column is not an integer,
		/// because int.TryParse writes 0 on failure.
		/// </summary>
		public int Level;
		public string ID;
		/// <summary>
		/// The whole raw line as read; the string filters search it, so they also match key, level
		/// and category digits.
		/// </summary>
		public string Line;
		public string GUID;
		public List<UniformatEntry> Childs { get; set; }
		public UniformatEntry Parent;

		[XmlIgnore]
		public Category Category { get; set; }

		[XmlIgnore]
		public string SimpleCategory { get; set; }

		#region UI

		[XmlIgnore]
		public string OmniClassCategory
		{
			get
			{
				if (Category != null)
					return Category.Name;
				else
					return "";
			}
		}

		[XmlIgnore]
		public string OmniClassNumberAndTitle
		{
			get
			{
				// The getter trims Note in place, so reading this property changes the stored
				// note.
				if (!string.IsNullOrWhiteSpace(Note))
				{
					Note = Note.Trim();
				}
				return Key + " - " + Note;
			}
		}
		#endregion

		public UniformatEntry()
		{ }

		public UniformatEntry(string key, string note, int level, string id, string line, UniformatEntry parent)
		{
			Key = key;
			Note = note;
			Level = level;
			ID = id;
			Line = line;
			Childs = new List<UniformatEntry>();
			Parent = parent;
		}

		public UniformatEntry(string key, string note, int level, string id, string line, UniformatEntry parent, string cat)
		{
			Key = key;
			Note = note;
			Level = level;
			ID = id;
			Line = line;
			Childs = new List<UniformatEntry>();
			Parent = parent;
			SimpleCategory = cat;
		}

		/// <summary>
		/// Copies an entry for the filtered trees; ID, Parent and SimpleCategory are not copied,
		/// and Childs starts empty so the filters add only matching branches.
		/// </summary>
		public UniformatEntry Dublicate()
		{
			return new UniformatEntry()
			{
				Key = this.Key,
				Note = this.Note,
				Level = this.Level,
				Line = this.Line,
				GUID = this.GUID,
				Category = this.Category,
				Childs = new List<UniformatEntry>()
			};
		}

		public static List<UniformatEntry> ReadOmniClassFile(Document document, string filepath, out List<Category> foundCategories)
		{
			List<UniformatEntry> uniformatEntries = null;
			// A missing file, no usable lines or any exception all give null; foundCategories
			// stays null unless usable lines were read.
			foundCategories = null;

			try
			{
				if (System.IO.File.Exists(filepath))
				{
					List<string> lines = GetFileLines(filepath);

					if (!CollectionUtils.IsNullOrEmptyIList(lines))
					{
						foundCategories = new List<Category>();
						uniformatEntries = new List<UniformatEntry>();
						string[] row0 = lines[0].Split('\t');
						int v = 1;
						// A non-numeric level gives 0, not 1, because TryParse overwrites v on
						// failure.
						int.TryParse(row0[2].Trim(), out v);

						UniformatEntry entry = new UniformatEntry(row0[0], row0[1], v, row0[3], lines[0], null);

						if (!string.IsNullOrWhiteSpace(row0[3]))
						{
							int catID = 0;
							if (int.TryParse(row0[3], out catID))
							{
								try
								{
									entry.Category = CollectorUtils.GetCategory(document, catID);
									if (entry.Category != null)
									{
										if (!foundCategories.Any(x => x.Id == entry.Category.Id))
										{
											foundCategories.Add(entry.Category);
										}
									}
								}
								catch
								{ }
							}
						}

						uniformatEntries.Add(entry);

						int i = 1;
						// The cursor starts at the second line; ReadLines advances i past every
						// line it nests and adds later top-level entries to uniformatEntries
						// itself.
						ReadLines(document, ref uniformatEntries, lines, ref i, entry, 1, ref foundCategories);

						return uniformatEntries;
					}
				}
			}
			catch
			{ }

			return null;
		}

		static List<string> GetFileLines(string filepath)
		{
			List<string> lines = new List<string>();
			// Open the file using a stream reader
			using (System.IO.StreamReader sr = new System.IO.StreamReader(filepath, Encoding.Default))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					string[] row = line.Split('\t');
					// Only lines with exactly four tab-separated fields are kept, so later code
					// can index row[0] to row[3] without checks.
					if (row.Length == 4)
					{
						lines.Add(line);
					}
				}
			}

			return lines;
		}

		static void ReadLines(Document doc, ref List<UniformatEntry> uniformatEntries, List<string> lines, ref int i, UniformatEntry entry, int level, ref List<Category> foundCategories)
		{
			for (int j = i; j < lines.Count; j++)
			{
				// Recursive calls move the shared cursor i forward, so j is resynced to skip lines
				// a deeper call already consumed.
				if (i != j)
				{
					j = i;
				}

				int index = j;

				// The resync can move j past the end even though the loop condition passed.
				if (index >= lines.Count)
					return;

				string[] row = lines[index].Split('\t');
				int i2 = 1;
				int.TryParse(row[2].Trim(), out i2);

				// The lookup runs before the level test, so a line handed back to a parent frame
				// is looked up again there; the Id check keeps foundCategories free of repeats.
				Category cat = null;
				if (!string.IsNullOrWhiteSpace(row[3]))
				{
					int catID = 0;
					if (int.TryParse(row[3], out catID))
					{
						try
						{
							cat = CollectorUtils.GetCategory(doc, catID);
							if (cat != null)
							{
								if (!foundCategories.Any(x => x.Id == cat.Id))
								{
									foundCategories.Add(cat);
								}
							}
						}
						catch
						{ }
					}
				}

				// A deeper line becomes a child even if it skips levels. For example, with levels
				// 1,2,3,2,1 the first 2 nests under the 1 and the 3 under that 2. The second 2
				// unwinds two frames and nests under the 1, and the last 1 becomes a new top-level
				// entry.
				if (i2 > entry.Level)
				{
					UniformatEntry subentry = new UniformatEntry(row[0], row[1], i2, row[3], lines[index], entry);
					subentry.Category = cat;
					entry.Childs.Add(subentry);
					i = i + 1;
					ReadLines(doc, ref uniformatEntries, lines, ref i, subentry, i2, ref foundCategories);
				}
				else if (i2 == entry.Level)
				{
					// Only level 1 siblings are added here, to the top-level list, with recursion
					// continuing from the new entry; deeper siblings return so the parent frame
					// nests them.
					if (i2 == 1)
					{
						UniformatEntry subentry = new UniformatEntry(row[0], row[1], i2, row[3], lines[index], null);
						subentry.Category = cat;
						uniformatEntries.Add(subentry);
						i = i + 1;
						ReadLines(doc, ref uniformatEntries, lines, ref i, subentry, i2, ref foundCategories);
					}
					else
					{
						return;
					}
				}
				else if (i2 < entry.Level)
				{
					// Returns without moving i, so a caller frame handles this line; a level lower
					// than every open entry, such as 0, ends reading and drops the remaining
					// lines.
					return;
				}
			}
		}

		public static List<UniformatEntry> FilterNodesByCategory(List<UniformatEntry> initialList, int catID)
		{
			List<UniformatEntry> filteredList = new List<UniformatEntry>();

			// A catID of -1 means no filter, so initialList is returned as it is.
			if (catID != -1)
			{
				if (!CollectionUtils.IsNullOrEmptyIList(initialList))
				{
					foreach (UniformatEntry uniformatEntry in initialList)
					{
						// A top-level entry is kept only when one of its descendants matches; its
						// own category alone is not enough.
						if (CheckChildsForCategory(uniformatEntry.Childs, catID))
						{
							UniformatEntry entry = FilterNodesByCategory(uniformatEntry, catID);

							filteredList.Add(entry);
						}
					}

					if (!CollectionUtils.IsNullOrEmptyIList(filteredList))
					{
						return filteredList;
					}
				}
			}

			// When nothing matches, the unfiltered list is returned rather than an empty one.
			return initialList;
		}

		/// <summary>
		/// Recursive filter. Return nodes by category
		/// </summary>
		/// <param name="uniformatEntry"></param>
		/// <param name="catID"></param>
		/// <returns></returns>
		public static UniformatEntry FilterNodesByCategory(UniformatEntry uniformatEntry, int catID)
		{
			try
			{
				// With a matching descendant, the result is a copy holding only the child branches
				// that lead to matches.
				if (!CollectionUtils.IsNullOrEmptyIList(uniformatEntry.Childs) && CheckChildsForCategory(uniformatEntry.Childs, catID))
				{
					UniformatEntry entryToAdd = uniformatEntry.Dublicate();
					foreach (UniformatEntry uniformatEntry2 in uniformatEntry.Childs)
					{
						UniformatEntry entry = FilterNodesByCategory(uniformatEntry2, catID);

						if (entry != null)
						{
							entryToAdd.Childs.Add(entry);
						}
					}

					return entryToAdd;
				}

				// Otherwise the entry itself, with all its original children, is returned when its
				// own category matches; any exception yields null, the same as a non-match.
				if (uniformatEntry.Category != null)
				{
					if (uniformatEntry.Category.Id.IntegerValue == catID)
					{
						return uniformatEntry;
					}
				}
			}
			catch
			{ }

			return null;
		}

		public static bool CheckChildsForCategory(List<UniformatEntry> uniformatEntries, int catID)
		{
			bool found = false;

			// Checks this level first, then searches depth-first and stops at the first match.
			found = uniformatEntries.Any(x => x.Category != null && x.Category.Id.IntegerValue == catID);

			if (!found)
			{
				foreach (UniformatEntry entry in uniformatEntries)
				{
					if (!CollectionUtils.IsNullOrEmptyIList(entry.Childs))
					{
						found = CheckChildsForCategory(entry.Childs, catID);
						if (found)
							break;
					}
				}
			}

			return found;
		}


		public static List<UniformatEntry> FilterNodesByString(List<UniformatEntry> initialList, string searcString)
		{
			List<UniformatEntry> filteredList = new List<UniformatEntry>();

			// A null or whitespace search string returns initialList unchanged.
			if (!string.IsNullOrWhiteSpace(searcString))
			{
				if (!CollectionUtils.IsNullOrEmptyIList(initialList))
				{
					foreach (UniformatEntry uniformatEntry in initialList)
					{
						if (CheckChildsForString(uniformatEntry.Childs, searcString))
						{
							UniformatEntry entry = FilterNodesByString(uniformatEntry, searcString);

							filteredList.Add(entry);
						}
					}

					if (!CollectionUtils.IsNullOrEmptyIList(filteredList))
					{
						return filteredList;
					}
				}
			}

			return initialList;
		}

		/// <summary>
		/// Recursive string filter. Return nodes by search string
		/// </summary>
		/// <param name="uniformatEntry"></param>
		/// <param name="searcString"></param>
		/// <returns></returns>
		public static UniformatEntry FilterNodesByString(UniformatEntry uniformatEntry, string searcString)
		{
			try
			{
				if (!CollectionUtils.IsNullOrEmptyIList(uniformatEntry.Childs) && CheckChildsForString(uniformatEntry.Childs, searcString))
				{
					UniformatEntry entryToAdd = uniformatEntry.Dublicate();

					foreach (UniformatEntry entry in uniformatEntry.Childs)
					{
						UniformatEntry child = FilterNodesByString(entry, searcString);
						if (child != null)
						{
							entryToAdd.Childs.Add(child);
						}
					}

					return entryToAdd;
				}

				// Only Line is lowered, so an upper-case letter in searcString never matches;
				// callers must pass the search string in lower case.
				if (uniformatEntry.Line.ToLower().Contains(searcString))
				{
					return uniformatEntry;
				}
			}
			catch
			{ }

			return null;
		}

		public static bool CheckChildsForString(List<UniformatEntry> uniformatEntries, string searcString)
		{
			bool found = false;

			found = uniformatEntries.Any(x => x.Line.ToLower().Contains(searcString));

			if (!found)
			{
				foreach (UniformatEntry entry in uniformatEntries)
				{
					if (!CollectionUtils.IsNullOrEmptyIList(entry.Childs))
					{
						found = CheckChildsForString(entry.Childs, searcString);
						if (found)
							break;
					}
				}
			}

			return found;
		}
	}

	public class NameAndCategory
	{
		string _name = "";
		public string Name
		{
			get
			{
				// Falls back to the category name when no name is set and caches it, so a later
				// change of Cat does not alter a cached Name; setting an empty name restores the
				// fallback.
				if (string.IsNullOrWhiteSpace(_name))
				{
					if (Cat != null)
					{
						_name = Cat.Name;
					}
				}

				return _name;
			}
			set
			{
				_name = value;
			}
		}
		public Category Cat { get; set; }
	}
}
