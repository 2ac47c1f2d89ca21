/*
 * Prompts the user to pick a point on a roof face and builds a HostSplitM for that face. It uses
 * the roof split host info and paneling layout curve persistence schemas, both created once in the
 * constructor. Provide returns null when the pick is cancelled, the picked element is not a roof,
 * no face is resolved, or any step throws.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Providers
{
    public class SleeperHostProvider : IProvider<HostSplitM>
    {
		private DocumentContainer _docH;
		private LayerType _layerType = LayerType.Panel;
		private BuiltInCategory _hostBic = BuiltInCategory.OST_Roofs;
		private string _messageSelectPrimary;
		private HostInfoPersistanceSchema _hostInfoPersistance;
		private LayoutCurvePersistanceSchema _curvePersistanceSchema;


		public SleeperHostProvider(DocumentContainer docH)
		{
			_docH = docH;
			_messageSelectPrimary = Ac.Mui.Localization.GetString("messageSelectRoofFaceForSleeper", "Select roof face for sleeper");
			_hostInfoPersistance = HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema();
			_curvePersistanceSchema = LayoutCurvePersistanceSchema.CreatePanelingLayoutCurveDataSchema();
		}


		public HostSplitM Provide()
		{
			HostSplitM hostModel = null;
			try
			{
				ISelectionFilter sfRoofFaces = new RoofFaceSelectionFilter(_docH.AllDocuments, _layerType);
				Reference r = SelectionUtils.PromptUserToSelectAndGetReference(_docH.UiApp, Autodesk.Revit.UI.Selection.ObjectType.PointOnElement, sfRoofFaces, _messageSelectPrimary);
				if (r != null)
				{
					Transform tr = null;
					HostObject roof = null;
					// Resolves the face and its roof across all open documents. tr receives the
					// transform that is then passed on to FaceInfo and HostSplitM.
					var face = RoofUtilities.GetFaceAndRoofByReference(_docH.AllDocuments, r, _layerType, out roof, out tr);


					// The category check against OST_Roofs rejects hosts that the face filter let
					// through but that are not roofs.
					if (roof != null && roof.Category != null && roof.Category.Id.IntegerValue == (int)_hostBic && face != null)
					{
						FaceInfo fi = new FaceInfo(face, r, roof, tr);
						
						hostModel = HostSplitM.Create(_docH, roof as RoofBase, fi, 
							_hostInfoPersistance, _curvePersistanceSchema, tr, _layerType);
					}
				}
			}
			catch (Exception ex) {}

			return hostModel;
		}
	}
}
