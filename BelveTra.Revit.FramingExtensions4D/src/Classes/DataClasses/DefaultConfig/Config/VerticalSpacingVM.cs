/*
 * Plain view-model that holds the vertical spacing rule parameters (SPLM, DGL1, DGR1, SPACING, the
 * calculated DGL1/DGR1 and the stud spacing rule) behind simple properties, plus two display
 * flags. Only StudSpacingType does more than store a value: it mirrors the chosen SpacingType into
 * the stud spacing rule as text.
 */
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config
{
    public class VerticalSpacingVM
    {
        private bool _freeBothEndsVisible = false;

        public bool FreeBothEndsVisible
        {
            get { return _freeBothEndsVisible; }
            set { _freeBothEndsVisible = value; }
        }

		private RuleParameterExtended ruleSPLM;
		private RuleParameterExtended ruleDGL1; private RuleParameterExtended ruleDGR1;
		private RuleParameterExtended ruleSPACING;
		private RuleParameterExtended ruleStudSpacingVM;


		private RuleParameterExtended ruleCalculatedDGL1;
		public RuleParameterExtended RuleCalculatedDGL1
		{
			get { return ruleCalculatedDGL1; }
			set { ruleCalculatedDGL1 = value; }
		}

		private RuleParameterExtended ruleCalculatedDGR1;
		public RuleParameterExtended RuleCalculatedDGR1
		{
			get { return ruleCalculatedDGR1; }
			set { ruleCalculatedDGR1 = value; }
		}



		public RuleParameterExtended RuleSPACING
		{
			get { return ruleSPACING; }
			set { ruleSPACING = value; }
		}

		private bool _formDefaultConfig = false;

        public bool FormDefaultConfig
        {
            get { return _formDefaultConfig; }
            set { _formDefaultConfig = value; }
        }


        /// <summary>
        /// The initializer bypasses the setter, so RuleStudSpacingVm.ValueString stays
        /// unsynchronised with this default until StudSpacingType is assigned.
        /// </summary>
        private SpacingType _studSpacingType = SpacingType.Start;

        public SpacingType StudSpacingType
        {
            get { return _studSpacingType; }
            set 
            {
                _studSpacingType = value;
                // RuleStudSpacingVm must be assigned before this setter runs, or a
                // NullReferenceException follows. For example, assigning SpacingType.Start stores
                // the text "Start".
                RuleStudSpacingVm.ValueString = _studSpacingType.ToString();
            }
        }


        public RuleParameterExtended RuleSPLM
		{
			get { return ruleSPLM; }
			set { ruleSPLM = value; }
		}

		public RuleParameterExtended RuleDGL1
		{
			get { return ruleDGL1; }
			set { ruleDGL1 = value; }
		}


		public RuleParameterExtended RuleDGR1
		{
			get { return ruleDGR1; }
			set { ruleDGR1 = value; }
		}

		public RuleParameterExtended RuleStudSpacingVm
		{
			get { return ruleStudSpacingVM; }
			set { ruleStudSpacingVM = value; }
		}

		public VerticalSpacingVM()
        {
			
        }

    }
}
