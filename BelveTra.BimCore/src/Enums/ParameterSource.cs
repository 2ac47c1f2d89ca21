using BelveTra.BimCore.Models.BimElement;
using System;

namespace BelveTra.BimCore.Enums
{
	/// <summary>
	/// Значения индекса по источнику <br/>
	/// Calculated - расчетные
	/// Instance - параметры экземпляра
	/// InstanceShared - общие параметры экземпляра
	/// Type - параметры типа
	/// TypeShared - общие параметры типа
	/// Family - параметры семейства
	/// FamilyShared - общие параметры семейства
	/// </summary>
	public enum ParameterSource
    {
        /// <summary>
        /// Host members mirror the element members for parameters read from the host element.
        /// </summary>
        NotDefined,
        Calculated,
        Instance,
        InstanceShared,
        Type,
        TypeShared,
        Family,
        FamilyShared,
        HostInstance,
        HostInstanceShared,
        HostType,
        HostTypeShared,
        HostFamily,
        HostFamilyShared,
    }
}
