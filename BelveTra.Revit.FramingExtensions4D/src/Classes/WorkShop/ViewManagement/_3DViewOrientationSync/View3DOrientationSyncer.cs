/*
 * Reorients a 3D view to match a template 3D view after applying a fixed transform to the
 * template's up and forward directions, keeping the view's own eye position. A locked view is
 * unlocked, reoriented and locked again; null views or any failure leave it unchanged.
 */
using Autodesk.Revit.DB;
using System;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Lock;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement._3DViewOrientationSync
{
	public class View3DOrientationSyncer
	{
		private Transform _transformToApply;
		private readonly ViewLocker _viewLocker = new ViewLocker();
		public View3DOrientationSyncer(Transform transformToApply)
		{
			_transformToApply = transformToApply;
		}
		public void Sync3DViewOrientationWithTemplate(View3D view, View3D template)
		{
			try
			{
				if (view != null && template != null)
				{
					var templateOrientation = template.GetOrientation();

					var viewOrientation = view.GetOrientation();


					XYZ upDir = _transformToApply.OfVector(templateOrientation.UpDirection).Normalize();
					XYZ forDir = _transformToApply.OfVector(templateOrientation.ForwardDirection);
					var newOr = new ViewOrientation3D(
						viewOrientation.EyePosition,
						upDir,
						forDir);

					bool needLock = false;
					if (view.IsLocked)
					{

						_viewLocker.UnLock3DView(view);
						needLock = true;

					}



					// If unlocking did not take effect, the orientation is not changed.
					if (!view.IsLocked)
					{
						view.SetOrientation(newOr);

						if (needLock)
						{
							_viewLocker.Set3DViewLock(view, true);

						}



					}



				}
			}
			catch
			{
			}

		}
	}
}
