/*
 * Collects groups of piece ids that are to be united, keeping each id in at most one group. A pair
 * that touches no group starts a new one, and a pair that touches existing groups extends or joins
 * them.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile.Merge
{
    public class ProfilesToMerge
    {
        private List<List<int>> _merge = new List<List<int>>();

        public ProfilesToMerge()
        {

        }

        public List<List<int>> Merge { get => _merge; set => _merge = value; }


        /// <summary>
        /// With groups {1,2} and {3,4}, MergeSolids(2,3) finds {1,2}, adds 3 and 4, and drops
        /// {3,4}, leaving {1,2,3,4}. MergeSolids(5,6) simply adds {5,6}.
        /// </summary>
        public void MergeSolids(int idCurrent, int idNext)
        {
            List<int> mergeList = _merge.Find(x => x.Contains(idCurrent));

            if (mergeList == null)
            {
                mergeList = _merge.Find(x => x.Contains(idNext));
            }

            if (mergeList == null)
            {
                List<int> mergeIds = new List<int> { idCurrent, idNext };
                _merge.Add(mergeIds);
                return;
            }

            // A second group that holds the other id is united into this one.
            List<int> otherList = _merge.Find(x => x != mergeList && x.Contains(idNext));
            if (otherList != null)
            {
                mergeList.AddRange(otherList.Where(id => !mergeList.Contains(id)).ToList());
                _merge.Remove(otherList);
            }

            if (!mergeList.Contains(idCurrent))
            {
                mergeList.Add(idCurrent);
            }

            if (!mergeList.Contains(idNext))
            {
                mergeList.Add(idNext);
            }
        }

        internal bool IsAlreadyInMerge(int id)
        {
            return _merge.Any(x => x.Contains(id));
        }
    }
}
