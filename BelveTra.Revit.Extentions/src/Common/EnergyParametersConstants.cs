namespace BelveTra.Revit.Extentions.Common {
    /// <summary>
    /// Параметры энерго модели
    /// </summary>
    public class EnergyParametersConstants {
        /// <summary>
        /// Назначение здания
        /// </summary>
        private string _buildingType = string.Empty;

        /// <summary>
        /// Тип параметров теплопроводности
        /// </summary>
        public enum ConductivityType2 {
            /// <summary>
            /// Площадь
            /// </summary>
            Area = 1,
            /// <summary>
            /// Периметр
            /// </summary>
            Perimeter = 2,
            /// <summary>
            /// Длина
            /// </summary>
            Length = 4,
            /// <summary>
            /// Высота
            /// </summary>
            Height = 8
        }
    }
}
