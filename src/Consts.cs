namespace Plugin
{
    /// <summary>
    /// Константы
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// Идентификатор модуля лицензии
        /// </summary>
        public const int PluginLicenseModuleId = 21016318;
        
        /// <summary>
        /// Sentry DSN
        /// </summary>
        public const string SentryDsn = "https://00000000000000000000000000000000@sentry.example/56";
        
        /// <summary>
        /// Elk url
        /// </summary>
        public const string ElkUrl = "https://logs.elk.example";
        
        /// <summary>
        /// Версия релиза
        /// </summary>
        public const string ReleaseVersion = "2.0.0.662993010";
        
        /// <summary>
        /// Типа релиза
        /// </summary>
        public const string ReleaseType = "dev";
        
        /// <summary>
        /// Имя проекта
        /// </summary>
        public const string ProjectName = "iiko-sailplay";
        
        /// <summary>
        /// Имя исходника
        /// </summary>
        public const string SourceName = "plugin";
        
        /// <summary>
        /// Имя плагина
        /// </summary>
        public const string PluginName = "SailPlayPlugin";
    }
}
