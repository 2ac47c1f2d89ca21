/*
 * Pairs an untyped value with a ParamInfo; both are settable.
 */
namespace BelveTra.BimCore.Models.Parameters
{
    public class ValueAndParamInfo
    {
        public object Value { get; set; }
        public ParamInfo P { get; set; }
    }
}
