/*
 * Records, for each family name, which width, height, bf and tf sets were found missing, keeping
 * each set at most once.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols
{
	public class MissingTypesCreateByDepthCache
	{
		readonly Dictionary<string, List<MissingData>> _cache;

		public MissingTypesCreateByDepthCache()
		{
			_cache = new Dictionary<string, List<MissingData>>();
		}

		/// <summary>
		/// Sets that IsEqual judges the same are dropped; the first entry for a family creates its
		/// list.
		/// </summary>
		public void AddToCache(string familyName, MissingData data)
		{
			if (!IsInCache(familyName, data))
			{
				if (_cache.ContainsKey(familyName))
				{
					_cache[familyName].Add(data);
				}
				else
				{
					_cache.Add(familyName, new List<MissingData>()
					{
						data
					});
				}
			}
		}

		public bool IsInCache(string familyName, MissingData data)
		{
			if (_cache.ContainsKey(familyName))
			{
				return _cache[familyName].Any(d => d.IsEqual(data));
			}

			return false;
		}

		public class MissingData
		{
			public double Width { get; set; }
			public double Height { get; set; }
			public double Bf { get; set; }
			public double Tf { get; set; }

			public MissingData(double width, double height, double bf, double tf)
			{
				Width = width;
				Height = height;
				Bf = bf;
				Tf = tf;
			}

			/// <summary>
			/// All four values must match by DoubleUtilities.IsDoublesEqual. GetMissingTypeInfo
			/// leaves bf and tf at 0 when it does not read them, so two such entries then match on
			/// width and height alone.
			/// </summary>
			public bool IsEqual(double width, double height, double bf, double tf)
			{
				return
					DoubleUtilities.IsDoublesEqual(Width, width) &&
					DoubleUtilities.IsDoublesEqual(Height, height) &&
					DoubleUtilities.IsDoublesEqual(Bf, bf) &&
					DoubleUtilities.IsDoublesEqual(Tf, tf);
			}

			public bool IsEqual(MissingData data)
			{
				return IsEqual(data.Width, data.Height, data.Bf, data.Tf);
			}
		}
	}
}
