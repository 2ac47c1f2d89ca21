/*
 * Locks or unlocks 3D views. Locking returns true if the view is already locked or can be locked
 * now, false for null or unlockable views; unlocking always returns true and tolerates null.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Lock
{
	public class ViewLocker
	{
		public bool Set3DViewLock(View3D view, bool lockView)
		{
			if (lockView)
			{
				return Lock3DView(view);
			}

			return UnLock3DView(view);
		}


		public bool UnLock3DView(View3D view)
		{
			view?.Unlock();

			return true;
		}
		public bool Lock3DView(View3D view)
		{
			if (view != null)
			{
				if (view.IsLocked)
				{
					return true;
				}

				if (view.CanBeLocked())
				{
					view.SaveOrientationAndLock();

					return true;

				}
			}

			return false;

		}


	}
}
