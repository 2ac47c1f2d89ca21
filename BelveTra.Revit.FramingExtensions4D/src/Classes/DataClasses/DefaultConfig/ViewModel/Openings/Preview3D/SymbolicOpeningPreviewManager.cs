/*
 * Builds and refreshes an interactive 3D preview of an opening's framing members from the opening
 * configuration. The constructor creates a CustomJoin3D placement model that supplies the 3D start
 * and end points for each member. Each Get*Items method draws that member's cross-section profiles
 * on an off-screen join canvas and pairs them by index with those placements.
 * DrawVerticalJoinTrimmer turns each pair into an extruded beam with end caps and black outline
 * edges. Change events from the join editors run the update callback, recompute the king and
 * trimmer placements and raise PropertyChanged for Configuration3D, whose getter rebuilds the
 * whole scene on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.Base;
using HelixToolkit.Wpf;
using Material = System.Windows.Media.Media3D.Material;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.Preview3D
{
    /// <summary>
    /// To set it up, construct it and then call CreateRuleParameter, which subscribes to the join
    /// editors and returns the parameter that carries this manager. The TrackChanges overloads and
    /// InsertUi hook it into a rule dialog. Its only shared state is the placement model and the
    /// scene collection, which is replaced on every rebuild.
    /// </summary>
    public class SymbolicOpeningPreviewManager : BindableBase
    {
        /// <summary>
        /// Supplies each member's join definition, used to draw profiles, and its UiData, whose
        /// events are watched. It is also handed to the update callback on every change.
        /// </summary>
        private readonly DefaultOpeningFrameInfoBase _openingConfig;
        private readonly OpeningPreviewModel _openingPreviewModel;
        private readonly Document _doc;
        private ModelVisual3D _windowModel;
        private Model3DGroup _model;
        /// <summary>
        /// Holds the 3D member placements and the opening lines used by DrawWindow.
        /// CustomJoinChanged recomputes the king and trimmer placements with InitKingTrimmer before
        /// each redraw.
        /// </summary>
        public CustomJoin3D _placementModel;

        /// <summary>
        /// The default camera sits at (40, 32, 60), looks along +Y and has +Z as up. These are
        /// plain auto-properties that raise no change notification.
        /// </summary>
        public Vector3D CameraUpDirection { get; set; } = new Vector3D(0, 0, 1);
        public Point3D CameraPosition { get; set; } = new Point3D(40, 32, 60);
        public Vector3D CameraLookDirection { get; set; } = new Vector3D(0, 1, 0);

        /// <summary>
        /// Receives the placement model's FOpening and the configuration before every redraw, so
        /// rule parameters are updated before placements are recomputed.
        /// </summary>
        private readonly Action<FrameOpening, DefaultOpeningFrameInfoBase> _updateRuleParameters;

        /// <summary>
        /// The wood texture is loaded from an embedded pack resource once per instance. The second
        /// texture marks beams whose 2D item has IsSelectedInUI set, and GetItemMaterial chooses
        /// between the two.
        /// </summary>
        private readonly Material _beamMaterial = MaterialHelper.CreateImageMaterial(@"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Classes/DataClasses/DefaultConfig/ViewModel/Openings/Resources/Wood.jpg", 1);
        private readonly Material _selectedBeamMaterial = MaterialHelper.CreateImageMaterial(@"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Classes/DataClasses/DefaultConfig/ViewModel/Openings/Resources/WoodSelected.jpg", 1);

        /// <summary>
        /// Creates instance of the class and initializes all important field.
        /// </summary>
        /// <param name="doc">Revit Document class instance.</param>
        public SymbolicOpeningPreviewManager(DefaultOpeningFrameInfoBase openingConfig, Document doc, bool isDoors, Action<FrameOpening, DefaultOpeningFrameInfoBase> updateRuleParameters)
        {
            // The preview model is built from isDoors first because the placement model receives
            // it in its constructor. The Document is kept for the InitKingTrimmer calls made on
            // each change.
            _updateRuleParameters = updateRuleParameters;
            _doc = doc;
            _openingConfig = openingConfig;
            _openingPreviewModel = new OpeningPreviewModel(isDoors);

            _placementModel = new CustomJoin3D(doc, openingConfig, _openingPreviewModel);
        }

        /// <summary>
        /// Collects the Model of every box from DrawWindow into one group and wraps it in a
        /// ModelVisual3D, so the opening outline enters the scene as a single visual.
        /// </summary>
        private ModelVisual3D InitWindowModel()
        {
            var res = new Model3DGroup();
            var windows = DrawWindow();
            foreach (var window in windows)
            {
                res.Children.Add(window.Model);
            }
            // Freezing makes the group immutable. A new group is built on each rebuild, so nothing
            // needs to change it later.
            res.Freeze();
            return new ModelVisual3D {Content = res};
        }

        #region PropertyChanged events for the custom user interface

        /// <summary>
        /// This is the collection the view actually shows. GenerateItems assigns a new instance to
        /// this field directly, bypassing the setter, so no PropertyChanged is raised for
        /// Configuration3DInner itself.
        /// </summary>
        private ObservableCollection<Visual3D> _configuration3DInner = new ObservableCollection<Visual3D>();

        public ObservableCollection<Visual3D> Configuration3DInner
        {
            get { return _configuration3DInner; }
            set { SetProperty(ref _configuration3DInner, value); }
        }

        private ObservableCollection<Visual3D> _Configuration3D = new ObservableCollection<Visual3D>();

        /// <summary>
        /// Reading this property rebuilds the entire scene (lights, window boxes and every beam)
        /// through GenerateItems before returning the new inner collection. Generate raises
        /// PropertyChanged for this name so the view reads it again and so triggers the redraw.
        /// </summary>
        public ObservableCollection<Visual3D> Configuration3D
        {
            get
            {
                GenerateItems();
                return Configuration3DInner;
            }
            set { SetProperty(ref _Configuration3D, value); }
        }

        /// <summary>
        /// Call that method to insert the UI into exsiting rule dialog.
        /// </summary>
        /// <param name="ruleParameters">Rule parameters of the dialog.</param>
        public void InsertUi(ObservableCollectionEx<RuleParameterExtended> ruleParameters)
        {
            // A null parameter list or a missing "customJoinRuleParameter" entry leaves everything
            // unchanged. Only a value that is a CustomConnectionBase gets this manager attached.
            var param = ruleParameters?.FindParameter("customJoinRuleParameter");
            if (param?.ValueObject is CustomConnectionBase customConn)
                customConn.SymbolicOpeningPreviewManager = this;
        }

        /// <summary>
        /// Watches one member's UiData so that replacing its preview object re-subscribes the
        /// manager, then subscribes to the current PreviewData directly. If uiData is null, the
        /// first subscription throws and the catch skips both steps.
        /// </summary>
        private void TrackChanges(CustomConnectionBaseUiData uiData)
        {
            try
            {
                void Del(object h) => uiData.PropertyChanged -= JoinUiDataObjectRecreated;
                // The handler is wrapped by EventHandlerUtils.MakeWeakSpecial, which receives a
                // local function that removes the handler from this same event.
                uiData.PropertyChanged += EventHandlerUtils.MakeWeakSpecial(JoinUiDataObjectRecreated, Del);
                // Subscribes to the preview data available now. Later replacements are caught by
                // JoinUiDataObjectRecreated.
                TrackChanges(uiData?.PreviewData);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Redraws on two kinds of change: beams added, removed or reordered (CollectionChanged),
        /// and property changes reported by the Items collection. Items is cast to
        /// ObservableCollection, so any other collection type throws and the catch leaves it
        /// unwatched.
        /// </summary>
        private void TrackChanges(CustomJoinVm customJoin)
        {
            try
            {
                if (customJoin != null)
                {
                    void Del(object h) => ((ObservableCollection<ItemInJoinVm>)customJoin.Items).CollectionChanged -= CollectionChanged;
                    ((ObservableCollection<ItemInJoinVm>)customJoin.Items).CollectionChanged += EventHandlerUtils.MakeWeakSpecial(CollectionChanged, Del);

                    // Changes reported here go through PropertyChanged, which ignores
                    // visibility-related names.
                    void Del1(object h) => customJoin.Items.PropertyChanged -= PropertyChanged;
                    customJoin.Items.PropertyChanged += EventHandlerUtils.MakeWeakSpecial(PropertyChanged, Del1);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Makes any property change reported by the dialog's rule parameter list redraw the
        /// preview, apart from visibility-related names.
        /// </summary>
        public void TrackChanges(ObservableCollectionEx<RuleParameterExtended> ruleParameters)
        {
            try
            {
                void Del(object h) => ruleParameters.PropertyChanged -= PropertyChanged;
                ruleParameters.PropertyChanged += EventHandlerUtils.MakeWeakSpecial(PropertyChanged, Del);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// A narrower subscription than TrackChanges: only value changes on symmetry parameters
        /// trigger a redraw.
        /// </summary>
        public void TrackSpecificPropertyChanged(ObservableCollectionEx<RuleParameterExtended> ruleParameters)
        {
            try
            {
                void Del(object h) => ruleParameters.PropertyChanged -= SpecificPropertyChanged;
                ruleParameters.PropertyChanged += EventHandlerUtils.MakeWeakSpecial(SpecificPropertyChanged, Del);
            }
            catch
            {
                // ignored
            }
        }

        private void SpecificPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to ValueString counts. The sender must be a RuleParameterExtended
            // whose Name contains "Symetr". For example, a parameter named "SymetricKing" changing
            // its ValueString redraws, while the same change on "HeaderHeight" does nothing.
            if (e?.PropertyName == nameof(RuleParameterExtended.ValueString))
            {
                var parameter = sender as RuleParameterExtended;
                if (parameter?.Name.Contains("Symetr") == true)
                    CustomJoinChanged();
            }
        }

        /// <summary>
        /// Runs on any property change of a watched UiData and subscribes to whatever PreviewData
        /// it holds now, so a newly created preview object also drives redraws. It does not redraw
        /// by itself.
        /// </summary>
        private void JoinUiDataObjectRecreated(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            TrackChanges((sender as CustomConnectionBaseUiData)?.PreviewData);
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The name is lowercased before the substring test, so "Visibility" and "IsVisible"
            // are both skipped. Every other property name leads to a full update and redraw.
            if (propertyChangedEventArgs.PropertyName.ToLower().Contains("visibi"))
                return;
            CustomJoinChanged();
        }

        public void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Requiring the original source to be a TabControl filters out SelectionChanged events
            // bubbling up from nested selectors such as lists or combo boxes. Marking the event
            // handled stops outer tab controls from reacting again.
            if (sender is TabControl && e.OriginalSource is TabControl)
            {
                e.Handled = true;
                // Switching tabs clears the beam highlights in every join editor, so no beam keeps
                // the selected texture.
                ResetIsSelectedInUi();
            }
        }

        /// <summary>
        /// Any structural change to a watched beam list, whatever its action, triggers the same
        /// full update.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            CustomJoinChanged();
        }

        /// <summary>
        /// The order matters. Rule parameters are updated first, then the king and trimmer
        /// placements are recomputed from the document, and only then is the view told to re-read
        /// Configuration3D, so the redraw uses fresh geometry. A failure at any step is swallowed
        /// and skips the steps after it.
        /// </summary>
        private void CustomJoinChanged()
        {
            try
            {
                _updateRuleParameters.Invoke(_placementModel.FOpening, _openingConfig);
                _placementModel.InitKingTrimmer(_doc);
                Generate();
            }
            catch
            {
                // ignored
            }
        }

        #endregion

        public RuleParameterExtended CreateRuleParameter()
        {
            try
            {
                // Subscribes to all twelve member editors: header, sill, both kings, both
                // trimmers, both top trimmers, both bottom trimmers and both cripple blocks. Side
                // connections are reached with ?., so a missing side passes null and is skipped
                // inside TrackChanges.
                TrackChanges(_openingConfig.CustommHeaderType.UiData);
                TrackChanges(_openingConfig.CustomSillType.UiData);
                TrackChanges(_openingConfig.CustomKingType.CustomKingTypeLeft?.UiData);
                TrackChanges(_openingConfig.CustomKingType.CustomKingTypeRight?.UiData);
                TrackChanges(_openingConfig.CustomTrimmerType.CustomTypeLeft?.UiData);
                TrackChanges(_openingConfig.CustomTrimmerType.CustomTypeRight?.UiData);
                TrackChanges(_openingConfig.CustomTopTrimmerType.Left?.UiData);
                TrackChanges(_openingConfig.CustomTopTrimmerType.Right?.UiData);
                TrackChanges(_openingConfig.CustomBottomTrimmerType.Left?.UiData);
                TrackChanges(_openingConfig.CustomBottomTrimmerType.Right?.UiData);
                TrackChanges(_openingConfig.TopCrippleBlock.CustomConnection?.UiData);
                TrackChanges(_openingConfig.BottomCrippleBlock.CustomConnection?.UiData);
                // Requests the first drawing once subscriptions are in place. The getter's rebuild
                // happens when the view reads Configuration3D.
                Generate();
            }
            catch
            {
                // ignored
            }

            // The parameter is returned even if subscribing failed part way, so the dialog always
            // receives the preview with this manager as its value.
            return new RuleParameterExtended{ Name = "SymbolicOpeningPreview", ValueObject = this};
        }

        /// <summary>
        /// Visits the same twelve member editors as CreateRuleParameter. An exception from one of
        /// the property chains before a ?. stops the remaining resets.
        /// </summary>
        private void ResetIsSelectedInUi()
        {
            try
            {
                ResetIsSelectedInUI(_openingConfig.CustommHeaderType.UiData);
                ResetIsSelectedInUI(_openingConfig.CustomSillType.UiData);
                ResetIsSelectedInUI(_openingConfig.CustomKingType.CustomKingTypeLeft?.UiData);
                ResetIsSelectedInUI(_openingConfig.CustomKingType.CustomKingTypeRight?.UiData);
                ResetIsSelectedInUI(_openingConfig.CustomTrimmerType.CustomTypeLeft?.UiData);
                ResetIsSelectedInUI(_openingConfig.CustomTrimmerType.CustomTypeRight?.UiData);
                ResetIsSelectedInUI(_openingConfig.CustomTopTrimmerType.Left?.UiData);
                ResetIsSelectedInUI(_openingConfig.CustomTopTrimmerType.Right?.UiData);
                ResetIsSelectedInUI(_openingConfig.CustomBottomTrimmerType.Left?.UiData);
                ResetIsSelectedInUI(_openingConfig.CustomBottomTrimmerType.Right?.UiData);
                ResetIsSelectedInUI(_openingConfig.TopCrippleBlock.CustomConnection?.UiData);
                ResetIsSelectedInUI(_openingConfig.BottomCrippleBlock.CustomConnection?.UiData);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Clears IsSelectedInUI on every beam of one editor's preview. A null uiData or
        /// PreviewData makes the foreach throw, and the catch turns that into no change.
        /// </summary>
        private void ResetIsSelectedInUI(CustomConnectionBaseUiData uiData)
        {
            try
            {
                foreach (var item in uiData?.PreviewData?.Items)
                {
                    item.IsSelectedInUI = false;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Drawing happens on demand. This only raises the notification, and the rebuild runs when
        /// Configuration3D is read.
        /// </summary>
        private void Generate()
        {
            OnPropertyChanged(nameof(Configuration3D));
        }

        private void GenerateItems()
        {
            try
            {
                // A fresh collection is created on each rebuild instead of clearing the old one,
                // so the old visuals are dropped together with the collection.
                _configuration3DInner = null;
                _configuration3DInner = new ObservableCollection<Visual3D>();

                // Lights are added first, then the opening outline, then the framing beams. If
                // drawing fails part way, the catch leaves the collection with whatever was added
                // so far.
                Configuration3DInner.Add(new MyLights());
                Configuration3DInner.Add(InitWindowModel());

                DrawJoin();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Each call passes the section's in-plane axes, whether to reverse the path direction, and
        /// a 2D rotation. Header, sill and top support header rotate their profiles by 90 degrees
        /// and use Y as the section X axis; the sill's Y axis points down (0, 0, -1). All vertical
        /// members use the X axis with -Y as section Y, and the right-hand ones mirror X to +1 and
        /// reverse start and end. Cripples use the left-hand setup.
        /// </summary>
        private void DrawJoin()
        {
            //HEADER
            DrawVerticalJoinTrimmer(GetHeaderItems(), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1), false, false, 90);

            //SILL
            DrawVerticalJoinTrimmer(GetSillItems(), new Vector3D(0, 1, 0), new Vector3D(0, 0, -1), true, false, 90);

            //TOP SUPPORT HEADER
            DrawVerticalJoinTrimmer(GetTopSupportHeaderItems(), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1), false, false, 90);

            //LEFT TRIMMER
            DrawVerticalJoinTrimmer(GetLeftTrimmerItems(), new Vector3D(-1, 0, 0), new Vector3D(0, -1, 0), false, false, 0);

            //RIGHT TRIMMER
            DrawVerticalJoinTrimmer(GetRightTrimmerItems(), new Vector3D(1, 0, 0), new Vector3D(0, -1, 0), true, true, 0);

            //LEFT KING
            DrawVerticalJoinTrimmer(GetLeftKingItems(), new Vector3D(-1, 0, 0), new Vector3D(0, -1, 0), false, false, 0);

            //RIGHT KING
            DrawVerticalJoinTrimmer(GetRightKingItems(), new Vector3D(1, 0, 0), new Vector3D(0, -1, 0), true, true, 0);

            //LEFT TOP TRIMMER
            DrawVerticalJoinTrimmer(GetLeftTopTrimmerItems(), new Vector3D(-1, 0, 0), new Vector3D(0, -1, 0), false, false, 0);

            //RIGHT TOP TRIMMER
            DrawVerticalJoinTrimmer(GetRightTopTrimmerItems(), new Vector3D(1, 0, 0), new Vector3D(0, -1, 0), true, true, 0);

            //LEFT BOTTOM TRIMMER
            DrawVerticalJoinTrimmer(GetLeftBottomTrimmerItems(), new Vector3D(-1, 0, 0), new Vector3D(0, -1, 0), false, false, 0);

            //RIGHT BOTTOM TRIMMER
            DrawVerticalJoinTrimmer(GetRightBottomTrimmerItems(), new Vector3D(1, 0, 0), new Vector3D(0, -1, 0), true, true, 0);

            //TOP CRIPPLE
            DrawVerticalJoinTrimmer(GetTopCrippleItems(), new Vector3D(-1, 0, 0), new Vector3D(0, -1, 0), false, false, 0);

            //BOTTOM CRIPPLE
            DrawVerticalJoinTrimmer(GetBottomCrippleItems(), new Vector3D(-1, 0, 0), new Vector3D(0, -1, 0), false, false, 0);
        }

        /// <summary>
        /// Draws the header's profiles on an off-screen 100×100 canvas and pairs drawn profile i
        /// with placement i. If the placement list is shorter than the drawn beams, indexing throws
        /// and the catch returns only the pairs built so far. Extra placements beyond the drawn
        /// beams are left out.
        /// </summary>
        private List<PreviewItem> GetHeaderItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                var customJoinUiHeader = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                // The identity tells the join canvas which member type to draw, in left-to-right
                // direction, as a standard wood opening.
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.HeaderStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                // A fresh view model is built from the saved definition's JoinItemDefinition
                // entries, so drawing the preview never touches the live editor's item list.
                var previewCustomJoinVm =
                    new CustomJoinVm {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.CustommHeaderType.Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiHeader.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                // DrawBeams returns one 2D BeamItemOnGrid per join item. Each carries the polygon
                // and RenderTransform used later as the extrusion section.
                var drawnBeams = customJoinUiHeader.DrawBeams(previewCustomJoinVm);
                var header = _placementModel.GetHeader();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(header[i], drawnBeams[i]));
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }
        /// <summary>
        /// Same pairing as GetHeaderItems, but for the top support header. Its definition comes
        /// from CustommTopSupportHeaderType and its placements from GetTopSupportHeader.
        /// </summary>
        private List<PreviewItem> GetTopSupportHeaderItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                var customJoinUiHeader = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.TopSupportHeaderStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm { 
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.CustommTopSupportHeaderType.Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiHeader.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiHeader.DrawBeams(previewCustomJoinVm);
                var header = _placementModel.GetTopSupportHeader();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(header[i], drawnBeams[i]));
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }
        /// <summary>
        /// Same pairing as GetHeaderItems, using the sill definition and GetSill placements.
        /// DrawJoin later reverses their path and points the section Y axis downward.
        /// </summary>
        private List<PreviewItem> GetSillItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                var customJoinUiSill = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.SillStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.CustomSillType.Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiSill.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiSill.DrawBeams(previewCustomJoinVm);
                var sill = _placementModel.GetSill();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(sill[i], drawnBeams[i]));
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }

        /// <summary>
        /// Pairs the left king definition's profiles with GetLeftKing placements by index. A null
        /// left king type throws, and the catch returns an empty list.
        /// </summary>
        private List<PreviewItem> GetLeftKingItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                var customJoinUiLeftKing = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.KingStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm
                    {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.CustomKingType.CustomKingTypeLeft.Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiLeftKing.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiLeftKing.DrawBeams(previewCustomJoinVm);
                var leftking = _placementModel.GetLeftKing();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(leftking[i], drawnBeams[i]));
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }
        private List<PreviewItem> GetRightKingItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                // The right king takes its definition from GetCustomConnection(false) rather than
                // a named right-side property. Pairing and failure handling are otherwise the same
                // as for the left king.
                var customJoinUiRightKing = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.KingStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm
                    {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(_openingConfig.CustomKingType.GetCustomConnection(false).Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiRightKing.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiRightKing.DrawBeams(previewCustomJoinVm);
                var rightking = _placementModel.GetRightKing();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(rightking[i], drawnBeams[i]));
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }
        /// <summary>
        /// Pairs the left trimmer definition's profiles with GetLeftTrimmer placements by index,
        /// with the same truncate-on-failure behaviour as the other members.
        /// </summary>
        private List<PreviewItem> GetLeftTrimmerItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                var customJoinUiLeftTrimmer = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.TrimmerStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm
                    {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.CustomTrimmerType.CustomTypeLeft.Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiLeftTrimmer.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiLeftTrimmer.DrawBeams(previewCustomJoinVm);
                var lefttrimmer = _placementModel.GetLeftTrimmer();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(lefttrimmer[i], drawnBeams[i]));
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }

        private List<PreviewItem> GetRightTrimmerItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                // The right trimmer's definition comes from GetCustomConnection(false). Its
                // placements come from GetRightTrimmer.
                var customJoinUiRightTrimmer = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.TrimmerStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm
                    {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.CustomTrimmerType.GetCustomConnection(false).Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiRightTrimmer.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiRightTrimmer.DrawBeams(previewCustomJoinVm);
                var righttrimmer = _placementModel.GetRightTrimmer();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(righttrimmer[i], drawnBeams[i]));
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }

        /// <summary>
        /// Pairs the left top trimmer's profiles with the placements from GetLeftTopTrimmer, one to
        /// one by index.
        /// </summary>
        private List<PreviewItem> GetLeftTopTrimmerItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                var customJoinUiLeftTrimmer = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.TopTrimmerStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm
                    {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.CustomTopTrimmerType.Left.Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiLeftTrimmer.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiLeftTrimmer.DrawBeams(previewCustomJoinVm);
                var thingy = _placementModel.GetLeftTopTrimmer();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(thingy[i], drawnBeams[i]));
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }

        /// <summary>
        /// The right top trimmer's definition comes from GetCustomConnection(false), paired with
        /// GetRightTopTrimmer placements.
        /// </summary>
        private List<PreviewItem> GetRightTopTrimmerItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                var customJoinUiRightTrimmer = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.TopTrimmerStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm
                    {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.CustomTopTrimmerType.GetCustomConnection(false).Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiRightTrimmer.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiRightTrimmer.DrawBeams(previewCustomJoinVm);
                var thingy = _placementModel.GetRightTopTrimmer();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(thingy[i], drawnBeams[i]));
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }

        /// <summary>
        /// Pairs the left bottom trimmer's profiles with GetLeftBottomTrimmer placements by index.
        /// </summary>
        private List<PreviewItem> GetLeftBottomTrimmerItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                var customJoinUiLeftTrimmer = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.BottomTrimmerStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm
                    {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.CustomBottomTrimmerType.Left.Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiLeftTrimmer.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiLeftTrimmer.DrawBeams(previewCustomJoinVm);
                var thingy = _placementModel.GetLeftBottomTrimmer();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(thingy[i], drawnBeams[i]));
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }

        /// <summary>
        /// The right bottom trimmer's definition comes from GetCustomConnection(false), paired with
        /// GetRightBottomTrimmer placements.
        /// </summary>
        private List<PreviewItem> GetRightBottomTrimmerItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                var customJoinUiRightTrimmer = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.BottomTrimmerStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm
                    {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.CustomBottomTrimmerType.GetCustomConnection(false).Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiRightTrimmer.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiRightTrimmer.DrawBeams(previewCustomJoinVm);
                var thingy = _placementModel.GetRightBottomTrimmer();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(thingy[i], drawnBeams[i]));
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }

        /// <summary>
        /// Unlike the other members, cripple placements can outnumber the drawn profiles. The extra
        /// placements reuse the profiles in rotation.
        /// </summary>
        private List<PreviewItem> GetTopCrippleItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                var customJoinUiLeftTrimmer = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.TopCrippleStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm
                    {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.TopCrippleBlock.CustomConnection.Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiLeftTrimmer.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiLeftTrimmer.DrawBeams(previewCustomJoinVm);
                var thingy = _placementModel.GetTopCripple();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(thingy[i], drawnBeams[i]));
                }

                if (thingy.Count > drawnBeams.Count)
                {
                    for (var i = drawnBeams.Count; i < thingy.Count; i++)
                    {
                        // Extra placements reuse profiles cyclically by modulo. With 2 drawn
                        // profiles and 5 placements, placements 2, 3 and 4 get profiles 0, 1 and
                        // 0. With no drawn profiles at all, the modulo by zero throws and the
                        // catch returns an empty list.
                        positions.Add(new PreviewItem(thingy[i], drawnBeams[i % drawnBeams.Count]));
                    }
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }

        /// <summary>
        /// Same cyclic reuse as GetTopCrippleItems, using the bottom cripple block's definition and
        /// GetBottomCripple placements.
        /// </summary>
        private List<PreviewItem> GetBottomCrippleItems()
        {
            var positions = new List<PreviewItem>();
            try
            {
                var customJoinUiLeftTrimmer = new CustomJoinUIBase(new Canvas { Height = 100, Width = 100 });
                var customJoinTypeIdentity = new CustomJoinTypeIdentity(StudType.BottomCripleStud, CustomJoinDrawDirection.LeftToRight, true, FrameOpeningType.StandardOpening, ConfigurationType.Wood, false);
                var previewCustomJoinVm =
                    new CustomJoinVm
                    {
                        Items = new ObservableCollectionEx<ItemInJoinVm>(
                            _openingConfig.BottomCrippleBlock.CustomConnection.Definition.Items.Select(x => x.JoinItemDefinition)),
                        Identity = customJoinTypeIdentity
                    };
                customJoinUiLeftTrimmer.SetPreviewData(new CustomJoinPreviewData(customJoinTypeIdentity));
                var drawnBeams = customJoinUiLeftTrimmer.DrawBeams(previewCustomJoinVm);
                var thingy = _placementModel.GetBottomCripple();
                for (var i = 0; i < drawnBeams.Count; i++)
                {
                    positions.Add(new PreviewItem(thingy[i], drawnBeams[i]));
                }

                // More placements than profiles: each extra placement takes profile i modulo the
                // profile count, so 3 profiles and 4 placements give placement 3 profile 0.
                if (thingy.Count > drawnBeams.Count)
                {
                    for (var i = drawnBeams.Count; i < thingy.Count; i++)
                    {
                        positions.Add(new PreviewItem(thingy[i], drawnBeams[i % drawnBeams.Count]));
                    }
                }
            }
            catch
            {
                // ignored
            }

            return positions;
        }

        /// <summary>
        /// For each pair, turns the 2D canvas polygon into a 3D beam. It extrudes the section along
        /// the placement's start–end line, adds filled end caps, outlines both caps and links
        /// matching cap corners with black lines. Everything is appended to Configuration3DInner.
        /// </summary>
        private void DrawVerticalJoinTrimmer(List<PreviewItem> items, Vector3D xAxis, Vector3D yAxis, bool reverseStartEnd, bool right, double rotate = 0)
        {
            // Canvas units are scaled to a tenth before being used as model units.
            var scaleDown = new ScaleTransform(0.1, 0.1);
            foreach (var item in items)
            {
                var newGroup = new TransformGroup();
                // The item's existing transform is wrapped together with the extra rotation, so
                // the polygon is first placed as on the canvas and then rotated. This changes the
                // 2D item's RenderTransform.
                newGroup.Children.Add(item.Item2D.Poly.RenderTransform);
                newGroup.Children.Add(new RotateTransform(rotate));
                item.Item2D.Poly.RenderTransform = newGroup;

                var itemUI = item.Item2D;

                // Each polygon point goes through the combined render transform and then the 0.1
                // scale, giving the section outline in model units.
                var pFromPoly = itemUI.Poly.Points.Select(p => itemUI.Poly.RenderTransform.Transform(p))
                    .Select(p => scaleDown.Transform(p)).ToList();

                TranslateTransform moveToZero = null;
                if (moveToZero == null)
                {
                    // The canvas point (35, 110), passed through the same transforms, becomes the
                    // section's origin. With an identity render transform and no rotation it maps
                    // to (3.5, 11), so the translation is (-3.5, -11), and a polygon corner at
                    // (45, 110) ends up at (1, 0).
                    var tr = scaleDown.Transform(itemUI.Poly.RenderTransform.Transform(new Point(35, 110)));
                    moveToZero = new TranslateTransform(-tr.X, -tr.Y);
                }

                // This builder collects only the two end-cap polygons, with their texture
                // coordinates. The beam body comes from the extrusion.
                var builder = new MeshBuilder(false, true, false);
                var pWith0Transform = pFromPoly.Select(p => moveToZero.Transform(p)).ToList();

                XYZ start = item.PlacementItem.GetStartPoint();
                XYZ end = item.PlacementItem.GetEndPoint();

                var s = new Point3D(start.X, start.Y, start.Z);
                var e = new Point3D(end.X, end.Y, end.Z);

                var locationLineFromTo = new Point3DCollection(new[] { s, e });
                // Reversing swaps which end the extrusion path starts from. The end caps below
                // still use the unreversed start and end points.
                if (reverseStartEnd)
                    locationLineFromTo = new Point3DCollection(locationLineFromTo.Reverse());

                // The section is the anchored polygon, closed, swept along an open two-point path.
                // SectionXAxis sets the direction in which the section's X coordinate lies.
                var extrude = new MyExtrude(locationLineFromTo)
                { Section = new PointCollection(pWith0Transform), Path = locationLineFromTo, SectionXAxis = xAxis, IsPathClosed = false, IsSectionClosed = true};
                SetMaterial(item, extrude);
                Configuration3DInner.Add(extrude);

                // Both caps are added to the shared builder, so their triangle indices are offset
                // past the first cap's positions. Each call returns the cap's 3D corners for
                // outlining; an empty list means triangulation failed.
                Point3DCollection polygon = AddPolygon(builder, pWith0Transform, xAxis, yAxis, s);
                Point3DCollection secondGon = AddPolygon(builder, pWith0Transform, xAxis, yAxis, e);

                int thickness = 1;

                var edges = new LinesVisual3D { Points = polygon, Color = Colors.Black, Thickness = thickness, DepthOffset = 0 };
                var edges2 = new LinesVisual3D { Points = secondGon, Color = Colors.Black, Thickness = thickness, DepthOffset = 0 };

                Configuration3DInner.Add(edges);
                Configuration3DInner.Add(edges2);

                // The corners are scaled by 1.001 about the world origin, not about the beam, so
                // each moves 0.1% of its distance from the origin; for example, (40, 0, 0) becomes
                // (40.04, 0, 0). Only the connecting lines use the scaled points.
                var scaleLines = new ScaleTransform3D(1.001, 1.001, 1.001);

                polygon = new Point3DCollection(polygon.Select(x => scaleLines.Transform(x)));
                secondGon = new Point3DCollection(secondGon.Select(x => scaleLines.Transform(x)));

                // Both caps come from the same section points, so corner index i on one cap
                // matches index i on the other. Joining them gives the beam's long edges.
                for (int index = 0; index < polygon.Count; index++)
                {
                    int dep = 0;
                    var line = new Point3DCollection { polygon[index], secondGon[index] };
                    line.Freeze();
                    var lineVisual = new LinesVisual3D { Points = line, Color = Colors.Black, DepthOffset = dep, Thickness = thickness };
                    Configuration3DInner.Add(lineVisual);
                }

                var meshGeometryModel = new MeshGeometryVisual3D
                {
                    MeshGeometry = builder.ToMesh(true)
                };
                // The cap mesh gets the same material choice as the extrusion, so the caps and the
                // body match.
                SetMaterial(item, meshGeometryModel);
                Configuration3DInner.Add(meshGeometryModel);
            }
        }

        /// <summary>
        /// Returns the highlighted wood texture when the beam's 2D item is selected in the join
        /// editor, and the plain one otherwise.
        /// </summary>
        private Material GetItemMaterial(BeamItemOnGrid item)
        {
            if (item.IsSelectedInUI)
                return _selectedBeamMaterial;
            return _beamMaterial;
        }

        private void SetMaterial(PreviewItem item, MeshElement3D mesh)
        {
            SetMaterial(item?.Item2D, mesh);
        }

        /// <summary>
        /// When GLOBAL_STATE.IsSteelTool() returns true, plain fill colours are used (SteelBlue if
        /// selected, otherwise LightSlateGray) and the null check on mesh is not applied. Otherwise
        /// the wood material is set on both front and back faces, so the surface shows from either
        /// side.
        /// </summary>
        private void SetMaterial(BeamItemOnGrid item, MeshElement3D mesh)
        {
            if (GLOBAL_STATE.IsSteelTool())
            {
                mesh.Fill = item.IsSelectedInUI ? Brushes.SteelBlue : Brushes.LightSlateGray;
            }
            else
            {
                var bm = GetItemMaterial(item);
                if (mesh != null)
                {
                    mesh.Material = bm;
                    mesh.BackMaterial = bm;
                }
            }
            
        }


        /// <summary>
        /// Adds a polygon to the specified mesh builder.
        /// </summary>
        /// <param name="builder">
        /// The mesh builder.
        /// </param>
        /// <param name="points">A list of x/y points that represents the polygon. </param>
        /// <param name="axisX">X Axis</param>
        /// <param name="axisY">Y Axis</param>
        /// <param name="origin">Origin 3D Point - starting point</param>
        public Point3DCollection AddPolygon(MeshBuilder builder, IList<Point> points, Vector3D axisX, Vector3D axisY, Point3D origin)
        {
            // Builds the 3D corners and triangles of a planar polygon for the shared builder. The
            // points are triangulated in 2D by ear clipping; if that returns null, nothing is
            // added to the builder and an empty collection is returned.
            var result3D = new Point3DCollection();
            var triangulation = CuttingEarsTriangulator.Triangulate(points);
            if (triangulation != null)
            {
                // New triangle indices are offset by the builder's current position count, so
                // several polygons can share one builder without their indices overlapping.
                int ind0 = builder.Positions.Count;
                foreach (var p in points)
                {
                    // Each 2D point is placed in the plane spanned by the two axes through origin.
                    // For the header (axisX (0, 1, 0), axisY (0, 0, 1)), the point (1, 0.5) at
                    // origin s lands at s + (0, 1, 0.5).
                    var p3D = origin + (axisX * p.X) + (axisY * p.Y);
                    result3D.Add(p3D);
                    builder.Positions.Add(p3D);
                }

                foreach (int triangle in triangulation)
                {
                    builder.TriangleIndices.Add(ind0 + triangle);
                }

                // One texture coordinate is added per corner. U alternates between 0 and 1 by
                // index parity, and V runs from 0 to 1 across the points. For 5 points this gives
                // (0, 0), (1, 0.25), (0, 0.5), (1, 0.75), (0, 1).
                var pewPew = new List<Point>();
                for (int index = 0; index < result3D.Count; index++)
                {
                    var val = ((double)index) / ((double)(points.Count - 1));
                    pewPew.Add(new Point(index % 2, val));
                }

                foreach (var point in pewPew)
                    builder.TextureCoordinates.Add(point);
            }

            return result3D;
        }


        /// <summary>
        /// Builds the simple opening outline shown behind the framing: a thin blue pane plus four
        /// brown 2×2 boxes at the jambs, sill and header. Sizes come from the preview model and
        /// positions from the placement model's opening lines. In HelixToolkit's BoxVisual3D,
        /// Length runs along X, Width along Y and Height along Z.
        /// </summary>
        private List<MeshElement3D> DrawWindow()
        {
            var res = new List<MeshElement3D>();

            // The pane is 0.5 units deep in Y and fills the window width and height, centred on
            // the window centre.
            var noggin = new BoxVisual3D
            {
                Width = 0.5,
                Height = _openingPreviewModel.WindowHeight,
                Length = _openingPreviewModel.WindowWidth,
                Center = new Point3D(_placementModel.OpeningPreviewModel.WindowCenter.X,
                    _placementModel.OpeningPreviewModel.WindowCenter.Y,
                    _placementModel.OpeningPreviewModel.WindowCenter.Z),
                Fill = Brushes.LightSkyBlue
            };

            res.Add(noggin);

            // Each jamb is centred on its window line's X and Y, at the window centre's height,
            // and spans the full window height.
            var leftStud = new BoxVisual3D
            {
                Width = 2,
                Height = _openingPreviewModel.WindowHeight,
                Length = 2f,
                Center = new Point3D(_placementModel.OpeningPreviewModel.LeftWindowLine.Origin.X,
                    _placementModel.OpeningPreviewModel.LeftWindowLine.Origin.Y,
                    _placementModel.OpeningPreviewModel.WindowCenter.Z),
                Fill = Brushes.SaddleBrown
            };

            res.Add(leftStud);

            var rightStud = new BoxVisual3D
            {
                Width = 2,
                Height = _openingPreviewModel.WindowHeight,
                Length = 2f,
                Center = new Point3D(_placementModel.OpeningPreviewModel.RightWindowLine.Origin.X,
                    _placementModel.OpeningPreviewModel.RightWindowLine.Origin.Y,
                    _placementModel.OpeningPreviewModel.WindowCenter.Z),
                Fill = Brushes.SaddleBrown
            };

            res.Add(rightStud);

            // The centre sits 1 unit above the sill line, so the 2-unit box spans upward from it.
            // A sill line at Z = 30 gives a box from 30 to 32.
            var sill = new BoxVisual3D
            {
                Width = 2,
                Height = 2f,
                Length = _openingPreviewModel.WindowWidth,
                Center = new Point3D(_placementModel.OpeningPreviewModel.WindowCenter.X,
                    _placementModel.OpeningPreviewModel.WindowCenter.Y,
                    _placementModel.OpeningPreviewModel.SillLine.Origin.Z+1),
                Fill = Brushes.SaddleBrown
            };
            res.Add(sill);

            // The centre sits 1 unit below the header line, so the box ends exactly at it. A
            // header line at Z = 80 gives a box from 78 to 80.
            var header = new BoxVisual3D
            {
                Width = 2,
                Height = 2f,
                Length = _openingPreviewModel.WindowWidth,
                Center = new Point3D(_placementModel.OpeningPreviewModel.WindowCenter.X,
                    _placementModel.OpeningPreviewModel.WindowCenter.Y,
                    _placementModel.OpeningPreviewModel.HeaderLine.Origin.Z - 1),
                Fill = Brushes.SaddleBrown
            };
            res.Add(header);

            return res;
        }
    }
}
