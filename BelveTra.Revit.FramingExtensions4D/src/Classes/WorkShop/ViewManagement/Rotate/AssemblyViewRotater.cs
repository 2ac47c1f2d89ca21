/*
 * Rotates an assembly's section view to its configured rotation and, on updates, can first return
 * the view to its unrotated state. Each rotation step is handed to one shared ViewSectionRotater.
 * Before undoing a rotation, the view's crop box transform is compared with the assembly transform
 * combined with each known rotation.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Rotate
{
	public class AssemblyViewRotater
	{
		private readonly RevitAssemblyViewType _viewType;
		private readonly AssemblyViewConfigItem _viewConfig;
		private readonly ViewSectionRotater _viewSectionRotater = new ViewSectionRotater();

		public AssemblyViewRotater (RevitAssemblyViewType viewType, AssemblyViewConfigItem viewConfig)
		{
			_viewType = viewType;
			_viewConfig = viewConfig;
		}

		public void RotateViewSection (View view, AssemblyViewConfig config,
			AssemblyData assemblyData, bool isUpdate, bool isMakeshifAssembly)
		{
			// The assembly-level rotation wins; the view item's rotation is used only when the
			// assembly value is None.
			var action = config != null ? PickRotationType(_viewConfig, config) : ViewSectionRotation.None;

			// The view is left untouched unless there is a config, the assembly is not makeshift,
			// the view is a ViewSection and assembly data exists.
			if (config != null && !isMakeshifAssembly && view is ViewSection && assemblyData != null) {
				// In this case the view is always reset and then rotated, even when the action is
				// None.
				if (assemblyData.SpecialCaseSmartAssemblies()) {
					UnrotateSectionViewToNormalState(view, assemblyData);
					_viewSectionRotater.RotateViewSection(view, action);
				} else {

					if (action != ViewSectionRotation.None) {
						if (GLOBAL_SETTINGS.IsSmartAssemblies) {
							if (!isUpdate) {
								_viewSectionRotater.RotateViewSection(view, action);
							} else {
								// With no assembly transform, an update changes nothing. A crop
								// box equal to the plain assembly-derived transform means the view
								// is still unrotated, so it is rotated directly.
								if (assemblyData.AssemblyTransform != null) {
									var assemblyTransfotm = AssemblyViewTypeUtiltes.FromAssemblyTransformToView(_viewType, assemblyData.AssemblyTransform);
									if (TransformUtils.IsTwoTransformsEqual(assemblyTransfotm, view.CropBox.Transform)) {
										_viewSectionRotater.RotateViewSection(view, action);
									} else {
										UnrotateSectionViewToNormalState(view, assemblyData);
										_viewSectionRotater.RotateViewSection(view, action);
									}
								}
							}
						} else {
							// Without smart assemblies, rotation happens only on first creation
							// and updates keep the view as it is.
							if (!isUpdate) {
								_viewSectionRotater.RotateViewSection(view, action);
							}
						}
					} else {
						// An update with no rotation configured only resets the view to its
						// unrotated state.
						if (GLOBAL_SETTINGS.IsSmartAssemblies && isUpdate) {
							if (assemblyData.AssemblyTransform != null) {
								UnrotateSectionViewToNormalState(view, assemblyData);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks four candidate rotations in turn against the current crop box and applies the
		/// matching reverse rotation. If none match, the view stays unchanged.
		/// </summary>
		private void UnrotateSectionViewToNormalState(View view, AssemblyData assemblyData) {
			var assemblyTransfotm = AssemblyViewTypeUtiltes.FromAssemblyTransformToView(_viewType, assemblyData.AssemblyTransform);

			Transform t = TransformUtils.TransformTransform(assemblyTransfotm, _viewSectionRotater.GetRotateSectionView90Transform(view));

			if (TransformUtils.IsTwoTransformsEqual(t, view.CropBox.Transform)) {
				_viewSectionRotater.RotateSectionViewer90(view as ViewSection, true);
			}

			t = TransformUtils.TransformTransform(assemblyTransfotm, _viewSectionRotater.GetRotateSectionView90Transform(view, true));

			if (TransformUtils.IsTwoTransformsEqual(t, view.CropBox.Transform)) {
				_viewSectionRotater.RotateSectionViewer90(view as ViewSection, false);
			}

			t = TransformUtils.TransformTransform(assemblyTransfotm, _viewSectionRotater.GetRotateSectionView180Transform(view));

			if (TransformUtils.IsTwoTransformsEqual(t, view.CropBox.Transform)) {
				_viewSectionRotater.RotateSectionViewer180(view as ViewSection, false);
			}

			t = TransformUtils.TransformTransform(assemblyTransfotm, _viewSectionRotater.GetRotateSectionView180Transform(view, true));

			if (TransformUtils.IsTwoTransformsEqual(t, view.CropBox.Transform)) {
				_viewSectionRotater.RotateSectionViewer180(view as ViewSection, true);
			}
		}

		/// <summary>
		/// Returns None only when both the assembly and the view item are None.
		/// </summary>
		public static ViewSectionRotation PickRotationType(AssemblyViewConfigItem viewConfig, AssemblyViewConfig assemblyConfig)
        {
			if (assemblyConfig.ViewSectionRotationType == ViewSectionRotation.None)
				return viewConfig.ViewSectionRotationType;
			return assemblyConfig.ViewSectionRotationType;
		}

		public void FlipSectionViewer180(ViewSection view) {
			_viewSectionRotater.FlipSectionViewer180(view);
		}
	}
}
