/*
 * Finds, creates or loads a framing family type whose B and H match a required width and depth,
 * and asks the user through dialogs when automatic creation or loading is switched off.
 * GetOrCreateFamilyType is the entry point: it first accepts the given type, then searches its
 * family, then tries creating a type through CreateNewType and loading one from the library
 * through LoadType. The public static flags are shared by all calls. Once
 * ErrorMessageShownDisabledTypeCreation is raised by a dialog answer or a zero dimension, later
 * calls stop prompting and return null for missing types. Progress.WasTerminatedByUser is raised
 * in the same cases to stop the running batch.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Library;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols.NameGeneration;
using BelveTra.Revit.UnitUtilities;
using Ac.Mui;
using Ac.ProgressBar;
using BelveTra.Utilities.AppDomainUtils;
using Brite.Controls;
using System.IO;
using System.Windows.Forms;
using BelveTra.Common.UI;
using BelveTra.Utilities;
using System.Windows.Media;
using Ac.Gui;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.MessageBoxWpfTemplates;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols
{
	public static class FramingSymbolUtils
	{
		/// <summary>
		/// When true, GetOrCreateFamilyType skips its minimum-size check.
		/// </summary>
		public static bool IsMetalFraming = false;
		/// <summary>
		/// Set once the user skips or cancels, or a zero dimension is hit. While it is true,
		/// GetOrCreateFamilyType returns null for any missing type without prompting, and nothing
		/// in this class sets it back to false.
		/// </summary>
		public static bool ErrorMessageShownDisabledTypeCreation = false;
		/// <summary>
		/// After ErrorMessageShownDisabledTypeCreation is raised, this tells "skip this frame and
		/// continue" (true) apart from cancel (false).
		/// </summary>
		public static bool ErrorMessageShownDisabledTypeCreationAndContinue
		{
			get { return _errorMessageShownDisabledTypeCreationAndContinue; }
			set { _errorMessageShownDisabledTypeCreationAndContinue = value; }
		}
		public static bool _errorMessageShownDisabledTypeCreationAndContinue = false;
		/// <summary>
		/// When true, matching and the missing-type message also use the bf and tf parameters, not
		/// just B and H.
		/// </summary>
		public static bool CheckAdditionalParametersIfTypeCreationIsDisabled = false;
		private static MissingTypesCreateByDepthCache MissingTypesCache = new MissingTypesCreateByDepthCache();

		/// <summary>
		/// Optional element whose family, type name and mark are put at the top of missing-type
		/// messages.
		/// </summary>
		public static Element CurrentFrameHost = null;

		/// <summary>
		/// Replaces the cache with an empty one; the dialog flags are left as they are.
		/// </summary>
		public static void ClearCache()
		{
			MissingTypesCache = new MissingTypesCreateByDepthCache();
		}

		/// <summary>
		/// Returns fs when it already matches, another type of the same family with equal B and H,
		/// or a newly created or library-loaded type. It returns fs again when the user declines
		/// creation. It returns null when fs is null, when an earlier answer has already disabled
		/// creation, or when the user skips or cancels the library load.
		/// </summary>
		public static FamilySymbol GetOrCreateFamilyType(Document doc, FamilySymbol fs, double width,
			double layerD, bool usePassedWidthHeight = false, bool usePassedHeight = true, bool checkForMin = false)
		{
			FamilySymbol result = null;

			try
			{
				if (fs != null)
				{
					// Unless the caller forces its own sizes, the width is taken from fs, and the
					// depth too when usePassedHeight is false. By default only the width is
					// replaced, so layerD still sets the depth.
					if (!usePassedWidthHeight)
					{
						width = FramingBeamUtils.GetB(fs);
						if (!usePassedHeight)
						{
							layerD = FramingBeamUtils.GetH(fs);
						}
					}

					bool isShould = true;

					// For non-metal framing with checkForMin, a width or depth not above 0.0166667
					// returns fs unchanged, with no search at all.
					if (checkForMin)
					{
						if (!IsMetalFraming)
						{
							isShould = width > 0.0166667 && layerD > 0.0166667;
						}
					}

					if (isShould)
					{
						// An exact match on the given type returns before any search, dialog or
						// transaction.
						if (IsDimensionsEqual(fs, width, layerD))
						{
							return fs;
						}

						result = FindFamilySymbolInFamily(fs, width, layerD);

						if (result == null)
						{
							// After an earlier skip or cancel, no more messages appear and the
							// null search result is returned.
							if (!ErrorMessageShownDisabledTypeCreation)
							{
								// For a zero dimension the warning is shown once and the flags
								// record a cancel. The batch is then terminated and fs is returned
								// as is.
								if (DoubleUtilities.IsZero(width) || DoubleUtilities.IsZero(layerD))
								{
									if (!ErrorMessageShownDisabledTypeCreation)
									{
										MessageBoxUtilities.ShowMessage1(
											$"Can't create {ElementInfoUtils.GetFamilyAndTypeName(fs)} type with 0 as one of its dimensions. " +
											$"Check to make sure that neither the layer thickness of the wall nor parameters " +
											$"of initial element {ElementInfoUtils.GetFamilyAndTypeName(fs)} are equal to 0:"
											+ Environment.NewLine + Environment.NewLine +
											$"{Localization.GetString("ruleWidth")} - {width.ConvertLengthFromApiToVisibleStringValue(doc)}"
											+ Environment.NewLine +
											$"{Localization.GetString("ruleDepth")} - {layerD.ConvertLengthFromApiToVisibleStringValue(doc)}"
											, MessageBoxIcon.Warning, true, false);

										ErrorMessageShownDisabledTypeCreation = true;
										ErrorMessageShownDisabledTypeCreationAndContinue = false;
									}

									Progress.WasTerminatedByUser = true;
									return fs;
								}

								// With automatic creation on, a new type is created without
								// asking; a null result falls through to the library load.
								if (GLOBAL_SETTINGS.AutomaticallyCreateNewTypes)
								{
									FamilySymbol createdType = CreateNewType(fs, width, layerD);
									if (createdType != null)
									{
										return createdType;
									}
								}

								// The wood tool never loads from the library. Other tools show the
								// load dialog, which may itself fall back to creation.
								if (!GLOBAL_STATE.IsWoodTool())
								{
									FamilySymbol loadedType = LoadType(doc, fs, width, layerD);
									if (loadedType != null)
									{
										return loadedType;
									}
								}

								// For the wood tool with automatic creation off, this is the step
								// that creates the type, with no prompt.
								if (!ErrorMessageShownDisabledTypeCreation)
								{
									FamilySymbol createdType = CreateNewType(fs, width, layerD);
									if (createdType != null)
									{
										return createdType;
									}
								}
							}
						}
					}
					else
					{
						return fs;
					}
				}
			}
			catch
			{
			}

			return result;
		}

		/// <summary>
		/// Builds the name first. For non-wood tools with automatic creation off, it then asks the
		/// user; declining sets the skip or cancel flags and returns the original fs, which
		/// GetOrCreateFamilyType passes back as a non-null result.
		/// </summary>
		private static FamilySymbol CreateNewType(FamilySymbol fs, double width, double layerD)
		{

			// The arguments go in as (layerD, width) to parameters (layerD, height). On the wood
			// path FormatDefaultName gets them back as width, then layerD, so the name reads width
			// x depth.
			string name = GetTypeName(fs, layerD, width, out double d);

			bool shouldCreateNewType = true;
			if (!GLOBAL_STATE.IsWoodTool())
			{
				if (!GLOBAL_SETTINGS.AutomaticallyCreateNewTypes)
				{
					MissingTypesCreateByDepthCache.MissingData data = GetMissingTypeInfo(fs, width, layerD, out string message, true);

					message = message + Environment.NewLine + Environment.NewLine +
						Localization.GetString("messageNewTypeCreationWarning") + Environment.NewLine +
						Environment.NewLine + string.Format(Localization.GetString("messageNewTypeNamePreview"), name);
					string buttonResult = ShowCreateNewTypeReport(message, name);
					if (buttonResult != "CreateNewType")
					{
						shouldCreateNewType = false;
						ErrorMessageShownDisabledTypeCreation = true;
						Progress.WasTerminatedByUser = true;

						if (buttonResult == "SkipFrameAndContinue")
						{
							ErrorMessageShownDisabledTypeCreationAndContinue = true;
						}
						else
						{
							ErrorMessageShownDisabledTypeCreationAndContinue = false;
						}
					}
				}
			}

			if (shouldCreateNewType)
			{
				// The new type, its B and H, and the d value are all written inside one
				// GlobalTransaction; the public overload opens its own SubTransaction within it.
				GlobalTransaction.StartTransaction();

				FamilySymbol createdFs = CreateNewType(fs, width, layerD, name);

				// d stays 0 for the wood tool and holds whatever the generator returned otherwise;
				// at zero, the "d" parameter keeps the value copied from fs.
				if (!DoubleUtilities.IsZero(d))
				{
					createdFs.SetParameterValue("d", d);
				}

				GlobalTransaction.CommitTransaction();

				return createdFs;
			}
			return fs;
		}

		/// <summary>
		/// Shows the library-load dialog, or loads without asking when automatic loading is on.
		/// "LoadType" returns the loaded type, or falls back to CreateNewType when nothing was
		/// loaded. "Yes" means skip this frame and continue, and any other answer cancels; both
		/// return null.
		/// </summary>
		private static FamilySymbol LoadType(Document doc, FamilySymbol fs, double width, double layerD)
		{
			MissingTypesCreateByDepthCache.MissingData data = GetMissingTypeInfo(fs, width, layerD, out string message, false);

			string mainLibraryFilesLocation = Path.Combine(FramingStartupUtils.GetMainLibraryFilesLocation(),
				"Library");

			string typeName = GetTypeName(fs, layerD, width, out double d);

			message = message + Environment.NewLine + Environment.NewLine +
				string.Format(Localization.GetString("messageNewTypeNamePreview"), typeName);

			string buttonResult = ShowLoadMissingReport(message, doc, fs.Family.Name, typeName,
				out FamilySymbol loadedType, mainLibraryFilesLocation);

			if (buttonResult == "Yes")
			{
				ErrorMessageShownDisabledTypeCreation = true;
				ErrorMessageShownDisabledTypeCreationAndContinue = true;
				Progress.WasTerminatedByUser = true;
			}
			else if (buttonResult == "LoadType")
			{
				if (loadedType != null)
				{
					return loadedType;
				}
				else
				{
					return CreateNewType(fs, width, layerD);
				}
			}
			else
			{
				ErrorMessageShownDisabledTypeCreation = true;
				ErrorMessageShownDisabledTypeCreationAndContinue = false;
				Progress.WasTerminatedByUser = true;
			}

			return null;
		}

		/// <summary>
		/// Builds the user message for a type missing from the family of fs. The returned
		/// MissingData holds the width and height, plus bf and tf read from fs when the
		/// additional-parameter check is on.
		/// </summary>
		private static MissingTypesCreateByDepthCache.MissingData GetMissingTypeInfo(
			FamilySymbol fs, double width, double heigth, out string message, bool isCreateType)
		{
			MissingTypesCreateByDepthCache.MissingData result =
				new MissingTypesCreateByDepthCache.MissingData(width, heigth, 0, 0);

			// A failed unit conversion leaves an empty string in the message; it does not stop the
			// method.
			string heightValue = "";
			try
			{
				heightValue = heigth.ConvertLengthFromApiToVisibleStringValue(fs.Document);
			}
			catch
			{
			}

			message = "";

			if (CurrentFrameHost != null)
			{
				message += "Frame Host: " + CurrentFrameHost.GetFamilyAndTypeName(false);
				string mark = CurrentFrameHost.GetMark();
				if (!string.IsNullOrWhiteSpace(mark))
				{
					message += "\nMark: " + mark;
				}
				message += "\n\n";
			}

			// isCreateType picks the template for the create dialog or the one for the load
			// dialog. Both get the family name and the formatted height.
			if (isCreateType)
			{
				message = message + string.Format(Localization.GetString("messageWallPlusCantFindTypeWithParametersCreate"),
												  fs.Family.Name, heightValue);
			}
			else
			{
				message = message + string.Format(Localization.GetString("messageWallPlusCantFindTypeWithParameters"),
												  fs.Family.Name, heightValue);
			}
			// With the additional check on, a second line with height, bf and tf is added;
			// otherwise the message ends with a period.
			if (CheckAdditionalParametersIfTypeCreationIsDisabled)
			{
				double bf = FramingBeamUtils.GetBf(fs);
				double tf = FramingBeamUtils.GetTF(fs);

				result.Bf = bf;
				result.Tf = tf;

				string bfValue = "";
				try
				{
					bfValue = bf.ConvertLengthFromApiToVisibleStringValue(fs.Document);
				}
				catch
				{
				}
				string tfValue = "";
				try
				{
					tfValue = tf.ConvertLengthFromApiToVisibleStringValue(fs.Document);
				}
				catch
				{
				}

				string messageSec = string.Format(
					Localization.GetString("messageWallPlusCantFindTypeWithParametersSecond"),
					heightValue, bfValue, tfValue);

				message += "\n" + messageSec;
			}
			else
			{
				message += ".";
			}

			return result;
		}

		/// <summary>
		/// For the wood tool the name comes from FormatDefaultName and d stays 0. Other tools use
		/// the generator from TypeNameGeneratorFactory, which may also return a d value to write to
		/// the new type.
		/// </summary>
		private static string GetTypeName(FamilySymbol fs, double layerD, double height, out double d)
		{
			d = 0;
			if (GLOBAL_STATE.IsWoodTool())
			{
				return FormatDefaultName(fs, height, layerD);
			}

			ITypeNameGenerator typeNameGenerator = TypeNameGeneratorFactory.Create();
			string name = typeNameGenerator.Generate(fs, layerD, out d);
			return name;
		}

		/// <summary>
		/// Returns the button key: "LoadType", "Yes" (skip frame) or "No" (cancel). The default
		/// "Yes" is what comes back if the dialog code throws.
		/// </summary>
		private static string ShowLoadMissingReport(string message, Document doc, string familyName, string typeName,
			out FamilySymbol loadedType, string mainLibraryFilesLocation)
		{
			loadedType = null;
			string buttonResult = "Yes";

			try
			{
				bool isStopped = false;

				// With automatic loading on, the dialog is skipped and loading is tried at once.
				if (!GLOBAL_SETTINGS.AutomaticallyLoadTypesByNameFromLibrary)
				{
					SmartAssembliesMessageData data = new SmartAssembliesMessageData
					{
						Zero = message,
						Tag = "Normal",
						TextColor = new SolidColorBrush(Colors.Red)
					};

					// The progress window is hidden while the dialog is open and shown again
					// afterwards, but only if it was visible before.
					if (Progress.IsShown)
					{
						isStopped = true;
						Progress.Hide(false);
					}

					MessageBoxExInfo messageBoxExInfo = new MessageBoxExInfo
					{
						FormOwner = new RevitOwnerWindowHandler(),
						Text = "a",
						Title = ConfigAppDomain.GetComponentDisplayName(),
						Icon = MessageBoxExIcons.Information,
						UseOptionCheck = true,
						OptionCheckValue = false,
						OptionCheckText = Localization.GetString("globalCaptionAutomaticalyLoadStandartProfileTypesNextTime"),

						Buttons = new List<MessageBoxExButton>
						{
							new MessageBoxExButton("LoadType", Localization.GetString("globalCaptionLoadTypesFromLibrarySearch")),
							new MessageBoxExButton("Yes", Localization.GetString("globalCaptionSkipThisFrame")),
							new MessageBoxExButton("No", Localization.GetString("buttonCancel"))
						}
					};

					buttonResult = MessageBoxExWPF.Show(messageBoxExInfo, data);

					// Ticking the option turns automatic loading on, both in memory and in the
					// saved settings, so later calls load without asking.
					if (messageBoxExInfo.OptionCheckValue == true)
					{
						ToolSettings settings = ToolSettings.GetConfig();
						settings.AutomaticallyLoadTypesByNameFromLibrary = true;
						GLOBAL_SETTINGS.AutomaticallyLoadTypesByNameFromLibrary = true;
						settings.Persist();
					}
				}
				else
				{
					buttonResult = "LoadType";
				}

				if (buttonResult == "LoadType")
				{
					// A load failure leaves loadedType null, and LoadType then falls back to
					// creating the type.
					try
					{
						RfaFilesInMainLibraryDirectory dir =
							new RfaFilesInMainLibraryDirectory(mainLibraryFilesLocation);
						loadedType = dir.LoadTypeByNameInTxtFile(doc, familyName, typeName);
					}
					catch
					{
					}
				}

				if (isStopped)
				{
					Progress.Show(false);
				}
			}
			catch
			{
			}

			return buttonResult;
		}

		/// <summary>
		/// Same dialog pattern as ShowLoadMissingReport, but for creating a type. The default "No"
		/// means a failure in the dialog counts as cancel.
		/// </summary>
		private static string ShowCreateNewTypeReport(string message, string typeName)
		{
			string buttonResult = "No";

			try
			{
				SmartAssembliesMessageData data = new SmartAssembliesMessageData
				{
					Zero = message,
					Tag = "Normal",
					TextColor = new SolidColorBrush(Colors.Red)
				};

				bool isStopped = false;

				if (Progress.IsShown)
				{
					isStopped = true;
					Progress.Hide(false);
				}

				MessageBoxExInfo messageBoxExInfo = new MessageBoxExInfo
				{
					FormOwner = new RevitOwnerWindowHandler(),
					Text = "a",
					Title = ConfigAppDomain.GetComponentDisplayName(),
					Icon = MessageBoxExIcons.Information,
					UseOptionCheck = true,
					OptionCheckValue = false,
					OptionCheckText = Localization.GetString("globalCaptionAutomaticalyCreateNewTypesNextTime"),

					Buttons = new List<MessageBoxExButton>
						{
							new MessageBoxExButton("CreateNewType", Localization.GetString("globalCaptionCreateNewType")),
							new MessageBoxExButton("SkipFrameAndContinue", Localization.GetString("globalCaptionSkipThisFrame")),
							new MessageBoxExButton("No", Localization.GetString("buttonCancel"))
						}
				};

				buttonResult = MessageBoxExWPF.Show(messageBoxExInfo, data);

				// The checkbox stores AllowToCreateNewTypes in the settings and
				// AutomaticallyCreateNewTypes globally, so later missing types are created without
				// a prompt.
				if (messageBoxExInfo.OptionCheckValue == true)
				{
					ToolSettings settings = ToolSettings.GetConfig();
					settings.AllowToCreateNewTypes = true;
					GLOBAL_SETTINGS.AutomaticallyCreateNewTypes = true;
					settings.Persist();
				}

				if (isStopped)
				{
					Progress.Show(false);
				}
			}
			catch
			{
			}

			return buttonResult;
		}

		/// <summary>
		/// Returns the first type of the family of initialFs, in the family's symbol order, whose B
		/// and H equal the requested values by IsDoublesEqual. initialFs itself can be that match.
		/// bf and tf of initialFs are read first and compared only when the additional-parameter
		/// check is on. Any exception gives null.
		/// </summary>
		public static FamilySymbol FindFamilySymbolInFamily(FamilySymbol initialFs, double requiredWidthApi, double requiredHeightApi)
		{
			FamilySymbol result = null;
			try
			{
				if (initialFs != null)
				{
					double bf1 = FramingParameterUtils.
						GetParameterValueInstaceOrTypeDoubleNotNulable(initialFs, "bf");
					double tf1 = FramingBeamUtils.GetTF(initialFs);

					foreach (FamilySymbol fs in initialFs.Family.Symbols())
					{
						double width = FramingBeamUtils.GetB(fs);
						double height = FramingBeamUtils.GetH(fs);
						if (requiredWidthApi.IsDoublesEqual(width))
						{
							if (requiredHeightApi.IsDoublesEqual(height))
							{
								if (CheckAdditionalParametersIfTypeCreationIsDisabled)
								{
									double bf2 = FramingParameterUtils.
										GetParameterValueInstaceOrTypeDoubleNotNulable(fs, "bf");

									if (bf2.IsDoublesEqual(bf1))
									{
										double tf2 = FramingBeamUtils.GetTF(fs);

										if (tf2.IsDoublesEqual(tf1))
										{
											result = fs;
											break;
										}
									}
								}
								else
								{
									result = fs;
									break;
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Any exception while reading B or H counts as not equal.
		/// </summary>
		private static bool IsDimensionsEqual(FamilySymbol fs, double requiredWidthApi, double requiredHeightApi)
		{
			try
			{
				double width = FramingBeamUtils.GetB(fs);
				double height = FramingBeamUtils.GetH(fs);
				if (requiredWidthApi.IsDoublesEqual(width))
				{
					if (requiredHeightApi.IsDoublesEqual(height))
					{
						return true;
					}
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Duplicates fs under newTypeName, or under a name from FormatDefaultName when it is
		/// empty. It then sets B to widthApi and H to layerD. It returns null if fs is null or the
		/// duplication throws.
		/// </summary>
		public static FamilySymbol CreateNewType(FamilySymbol fs, double widthApi, double layerD, string newTypeName = "")
		{
			FamilySymbol newFs = null;

			try
			{
				if (fs != null)
				{
					// Revit only starts a SubTransaction inside an open Transaction, so the caller
					// must already have one running.
					SubTransaction st = new SubTransaction(fs.Document);
					st.Start();

					if (string.IsNullOrWhiteSpace(newTypeName))
					{
						newTypeName = FormatDefaultName(fs, widthApi, layerD);
					}

					// A rejected name gets a number added: for "200x50" the loop tries "200x50 1",
					// then "200x50 2", and so on until IsFamilyTypeNameValid accepts one.
					if (FamilySymbolUtilities.IsFamilyTypeNameValid(newTypeName, fs.Family))
					{
						newFs = (FamilySymbol)fs.Duplicate(newTypeName);
					}
					else
					{
						int count = 1;
						string newTypeNameFront = newTypeName;
						newTypeNameFront = newTypeNameFront + " " + count.ToString();
						while (!FamilySymbolUtilities.IsFamilyTypeNameValid(newTypeNameFront, fs.Family))
						{
							newTypeNameFront = newTypeName;
							count = count + 1;
							newTypeNameFront = newTypeNameFront + " " + count.ToString();
						}
						newFs = (FamilySymbol)fs.Duplicate(newTypeNameFront);
					}


					// A failed commit is ignored. B and H are set after the sub-transaction,
					// inside the caller's transaction.
					try
					{
						st.Commit();
					}
					catch
					{
					}

					FramingBeamUtils.SetB(newFs, widthApi);
					FramingBeamUtils.SetH(newFs, layerD);
				}
			}
			catch
			{
			}

			return newFs;
		}

		/// <summary>
		/// Builds pre + width + "x" + height + post from the rounded, converted sizes. The prefix
		/// and suffix are taken from the name of fs by CategoryBrowserController, and the name is
		/// made unique with the same number loop as CreateNewType.
		/// </summary>
		private static string FormatDefaultName(FamilySymbol fs, double widthApi, double heightApi)
		{
			double width = widthApi.ConvertToLengthToMillimetersOrDecimalInchesFromApiWithRounding(
				fs.Document);
			double height = heightApi.ConvertToLengthToMillimetersOrDecimalInchesFromApiWithRounding(
				fs.Document);

			if (fs.Document.DisplayUnitSystem == DisplayUnit.IMPERIAL)
			{
				// In imperial documents, types whose name starts with LMBR get 0.5 added to the
				// width. The height gets 0.5 when it is at most 6 and 0.75 when larger, so 1.5 x
				// 5.5 becomes 2 x 6 and 1.5 x 7.25 becomes 2 x 8.
				if (fs.Name.StartsWith("LMBR"))
				{
					width += 0.5;
					if (height <= 6)
					{
						height += 0.5;
					}
					else
					{
						height += 0.75;
					}
				}
			}

			// Commas become dots, so the name does not depend on the current culture's decimal
			// separator.
			string newTypeWidth = width.ToString().Replace(",", ".");
			string newTypeHeight = height.ToString().Replace(",", ".");
			CategoryBrowserController.GetPreAndPost(fs.Name, out string pre, out string post);

			string newTypeName = pre + newTypeWidth + "x" + newTypeHeight + post;
			if (!FamilySymbolUtilities.IsFamilyTypeNameValid(newTypeName, fs.Family))
			{
				int count = 1;
				string newTypeNameFront = newTypeName;
				newTypeNameFront = newTypeNameFront + " " + count.ToString();
				while (!FamilySymbolUtilities.IsFamilyTypeNameValid(newTypeNameFront, fs.Family))
				{
					newTypeNameFront = newTypeName;
					count = count + 1;
					newTypeNameFront = newTypeNameFront + " " + count.ToString();
				}
				newTypeName = newTypeNameFront;
			}

			return newTypeName;
		}
	}
}
