/*
 * Tests the check between collecting a wall's layers and framing them.
 * FramingConfigurationProvider.Preprocess returns one FrameLayerData per layer with its validation
 * result, and PreFrameValidation and PreFrameValidationInfo act on those results. UnlinkLayer
 * rewrites the wall type's single layer link, and Preprocess rebuilds the document's caches before
 * each check. Tests that change GLOBAL_SETTINGS.ResolveFramingQuestions restore the saved value in
 * finally, because it is shared static state. One test answers the question window from an
 * Application.Idle handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.PreFrameValidate;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The check between collecting the layers to frame and framing them. Its report window does
    /// not open under Mono, so the framing questions are answered automatically (the tool's
    /// "solve framing problems automatically" settings) and the check is read from its result.
    /// </summary>
    public class PreFrameValidationTests
    {
        [Fact]
        public void AWallWhoseLayerHasNoConfigurationIsReportedAndLeftUnframed()
        {
            using (var model = new FramedWallModel("Validated wall", 1.5))
            {
                var doc = model.Doc;
                // Framing is switched on, but no configuration name or GUID is set, which gives
                // LayerHasNoConfigurationAssigned.
                UnlinkLayer(model.Wall.WallType, link => link.CreateWall = true);
                var layers = Preprocess(model);

                var layer = Assert.Single(layers);
                Assert.Equal(PreFrameValidationError.LayerHasNoConfigurationAssigned, layer.ValidationResult);
                // The message is built from the layer's link info, its layer types and any
                // configuration name read from a parameter.
                var message = layer.ValidationResult.GetReportValidationString(layer.LayerLinkInfo, layer.GetFrameLayerTypesString(), layer.ConfigurationNameFromParameter);
                Assert.Equal(FramingLocalizationUtils.GetString("globalMessageLayerHasNoConfigurationAssigned"), message);
                // Equal alone would also pass if the lookup and the message were both empty; this
                // checks the message has text.
                Assert.NotEmpty(message);

                var saved = GLOBAL_SETTINGS.ResolveFramingQuestions;
                try
                {
                    // The question is answered automatically with Continue, so framing goes on
                    // past the invalid layer instead of stopping.
                    GLOBAL_SETTINGS.ResolveFramingQuestions = new ResolveFramingQuestionsOptions { AutoResolveQuestions = true, MissingLinkOrOtherDataResolveType = FrameLinkOrOtherDataIsMissingResolveOptions.Continue };
                    var result = new MultiHostFramingService(new UIDocument(doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                    // Succeeded is returned even though the only layer is skipped.
                    Assert.Equal(Result.Succeeded, result);
                }
                finally
                {
                    GLOBAL_SETTINGS.ResolveFramingQuestions = saved;
                }
                // Skipping the layer means none of the model's stud symbol was placed and no frame
                // was stored on the wall.
                Assert.DoesNotContain(doc.Elements.OfType<FamilyInstance>(), f => f.Symbol == model.Stud);
                Assert.Empty(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
            }
        }

        [Fact]
        public void EachLayerProblemGetsItsOwnResult()
        {
            using (var model = new FramedWallModel("Validated wall", 1.5))
            {
                // Framing switched off on the layer.
                UnlinkLayer(model.Wall.WallType, link =>
                {
                    // With framing switched off, the named configuration is not enough, and the
                    // result is LayerFramingIsDisabled.
                    link.CreateWall = false;
                    link.ConfigurationName = "Validated wall";
                });
                Assert.Equal(PreFrameValidationError.LayerFramingIsDisabled, Assert.Single(Preprocess(model)).ValidationResult);

                // A configuration that was linked and has since been deleted.
                UnlinkLayer(model.Wall.WallType, link =>
                {
                    link.CreateWall = true;
                    link.ConfigurationName = "Deleted";
                    // A GUID that is not in the repository gives ConfigurationNoLongerExists, even
                    // though a name is set.
                    link.ConfigurationGUID = "0b6f6c1e-0000-4000-8000-000000000000";
                });
                Assert.Equal(PreFrameValidationError.ConfigurationNoLongerExists, Assert.Single(Preprocess(model)).ValidationResult);

                // The linked configuration is valid.
                var config = WallPlusConfigRepository.GetConfigurationsRepository().GetConfiguration("Validated wall");
                // The configuration is looked up by the name the model was created with, so its
                // name and GUID match a stored entry.
                UnlinkLayer(model.Wall.WallType, link =>
                {
                    link.CreateWall = true;
                    link.ConfigurationName = config.ConfigurationName;
                    link.ConfigurationGUID = config.GUID;
                });
                Assert.Equal(PreFrameValidationError.Valid, Assert.Single(Preprocess(model)).ValidationResult);
            }
        }

        [Fact]
        public void AutomaticAnswersCancelOrContinueAndOnlyConfigurationProblemsCanBePicked()
        {
            // Only the validation error and the layer types are filled in; the automatic answer
            // path reads no wall, link or configuration.
            var invalid = new List<FrameLayerData> { new FrameLayerData(null, null, null, PreFrameValidationError.LayerHasNoConfigurationAssigned, null, new[] { FrameLayerType.Frame }, "") };
            var saved = GLOBAL_SETTINGS.ResolveFramingQuestions;
            try
            {
                var validation = new PreFrameValidation(null);
                GLOBAL_SETTINGS.ResolveFramingQuestions = new ResolveFramingQuestionsOptions { AutoResolveQuestions = true, MissingLinkOrOtherDataResolveType = FrameLinkOrOtherDataIsMissingResolveOptions.Cancel };
                // With Cancel as the automatic answer, an invalid layer makes Validate return
                // Cancelled.
                Assert.Equal(Result.Cancelled, validation.Validate(ref invalid, new ValidationSummaryInfo(), new[] { FrameLayerType.Frame }));
                GLOBAL_SETTINGS.ResolveFramingQuestions.MissingLinkOrOtherDataResolveType = FrameLinkOrOtherDataIsMissingResolveOptions.Continue;
                Assert.Equal(Result.Succeeded, validation.Validate(ref invalid, new ValidationSummaryInfo(), new[] { FrameLayerType.Frame }));
                // Continue does not remove the invalid layer from the list passed by ref.
                Assert.Single(invalid);
            }
            finally
            {
                GLOBAL_SETTINGS.ResolveFramingQuestions = saved;
            }

            // Only configuration problems can be solved by picking a configuration; framing
            // switched off or a missing material cannot.
            Assert.True(PreFrameValidation.CanBeResolvedByPicking(PreFrameValidationError.LayerHasNoConfigurationAssigned));
            Assert.True(PreFrameValidation.CanBeResolvedByPicking(PreFrameValidationError.ConfigurationNoLongerExists));
            Assert.True(PreFrameValidation.CanBeResolvedByPicking(PreFrameValidationError.ConfigurationNameFromParameterIsInvalid));
            Assert.False(PreFrameValidation.CanBeResolvedByPicking(PreFrameValidationError.LayerFramingIsDisabled));
            Assert.False(PreFrameValidation.CanBeResolvedByPicking(PreFrameValidationError.LayerHasNoMaterialAssigned));
        }

        [Fact]
        public void AMissingMaterialIsExplainedInTheQuestionWithItsWallType()
        {
            using (var model = new FramedWallModel("Validated wall", 1.5))
            {
                var layer = new HostObjectAttrbutesAndLayerInfo(model.Wall.WallType).LayerInfo.Single();
                var info = new PreFrameValidationInfo();
                // The error is recorded with the wall as host and its single layer, so the
                // question can name the wall type.
                info.AddValidationError(PreFrameValidationError.LayerHasNoMaterialAssigned, new FramingHost(model.Wall), layer);

                // The question box is read and continued.
                string text = null;
                EventHandler idle = null;
                // Waits until a visible form exists. It unsubscribes before acting so that it runs
                // once, then reads the first label and clicks the first button in the first
                // FlowLayoutPanel.
                idle = (s, e) =>
                {
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                    if (form == null) return;
                    Application.Idle -= idle;
                    text = form.Controls[0].Controls.OfType<Label>().First().Text;
                    form.Controls[0].Controls.OfType<FlowLayoutPanel>().First().Controls.OfType<Button>().First().PerformClick();
                };
                // Subscribed before Validate, because Validate shows the window modally and the
                // idle handler is then the only code that can answer it.
                Application.Idle += idle;
                Assert.True(info.Validate());

                // The question starts with the report string for the error, followed by the wall
                // type on its own indented, starred line.
                Assert.StartsWith(PreFrameValidationError.LayerHasNoMaterialAssigned.GetReportValidationString(layer, null, null) + "\n        * Framed wall", text);
            }
        }

        /// <summary>Links the wall type's layer afresh (the layer link window), set up by <paramref name="set"/>.</summary>
        private static void UnlinkLayer(WallType wallType, System.Action<HostObjectLayerConfigVM> set)
        {
            var link = new HostObjectAttrbutesAndLayerInfo(wallType);
            var layer = link.LayerInfo.Single();
            // Marked as a Frame layer before set runs, so callers only supply the framing switch
            // and the configuration fields.
            layer.FramingLayerType = FrameLayerType.Frame;
            set(layer);
            // Written back to the wall type, where Preprocess reads it.
            link.PersistOn(wallType);
        }

        private static List<FrameLayerData> Preprocess(FramedWallModel model)
        {
            var repository = WallPlusConfigRepository.GetConfigurationsRepository();
            // The global beams cache is refilled for this document before preprocessing; the
            // second call, with the last flag false, supplies the details the provider is built
            // with.
            GLOBAL_SETTINGS.GlobalBeamsCache = DefaultSettingsUtilities.InitMaterialClassTypes(model.Doc, true, true);
            var details = DefaultSettingsUtilities.InitMaterialClassTypes(model.Doc, true, false);
            return new FramingConfigurationProvider(model.Doc, repository, details).Preprocess(new FramingHost(model.Wall), repository, FrameLayerType.Frame);
        }
    }
}
