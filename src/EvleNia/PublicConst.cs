/*
 * Gives the framework its named string constants. As const fields, their values are copied at
 * compile time into every assembly that reads them, so changing a value means rebuilding those
 * callers.
 */
namespace EvleNia
{
    /// <summary>The framework's constants, hidden from a reader: each holds its own name.</summary>
    public static class PublicConst
    {
        /// <summary>
        /// C_EMPTY holds the text "C_EMPTY", so it does not compare equal to an empty string.
        /// </summary>
        public const string C_EMPTY = nameof(C_EMPTY);
        public const string C_DATA_NOTIFICACION_KEY = nameof(C_DATA_NOTIFICACION_KEY);
        public const string C_DATA_NOTIFICACION_VALUE = nameof(C_DATA_NOTIFICACION_VALUE);
        public const string C_DEFAULT_NOTIFICATION_SMALL_ICON = nameof(C_DEFAULT_NOTIFICATION_SMALL_ICON);
        public const string C_ANROID_NOTIFICATION_CHANEL_NAME = nameof(C_ANROID_NOTIFICATION_CHANEL_NAME);
        public const string ASINC_PERIODIC_TAG = nameof(ASINC_PERIODIC_TAG);
        public const string ASINC_PERIODIC_NAME = nameof(ASINC_PERIODIC_NAME);
        public const string ASINC_ONETIME_TAG = nameof(ASINC_ONETIME_TAG);
        public const string ASINC_ONETIME_NAME = nameof(ASINC_ONETIME_NAME);
        public const string BACKGROUD_DATA = nameof(BACKGROUD_DATA);
    }
}
