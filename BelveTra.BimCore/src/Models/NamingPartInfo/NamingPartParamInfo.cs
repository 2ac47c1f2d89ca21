/*
 * Links a NamingPart to the ParamInfo it was built from and forwards Prefix and Suffix to that
 * NamingPart.
 */
using BelveTra.BimCore.Models.Parameters;
using BelveTra.CommonControls.DTO;

namespace BelveTra.BimCore.Models.NamingPartInfo
{
    public class NamingPartParamInfo
    {
        public NamingPart Item { get; set; }
        public ParamInfo P { get; set; }
        /// <summary>
        /// Prefix and Suffix read and write Item directly, so they throw while Item is null, as
        /// after the parameterless constructor.
        /// </summary>
        public string Prefix { get => Item.Prefix; set => Item.Prefix = value; }
        public string Suffix { get => Item.Suffix; set => Item.Suffix = value; }

		public NamingPartParamInfo()
        {

        }

		public NamingPartParamInfo(ParamInfo p)
        {
			// The NamingPart takes its Guid and its Name from the ParamInfo, so p must be
			// non-null.
			Item = new NamingPart()
			{
				Guid = p.Guid,
				Name = p.NameSource,
			};
			P = p;
        }

		public override string ToString()
        {
            return P?.NameSource;
        }
    }
}
