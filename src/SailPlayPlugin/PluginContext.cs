namespace SailPlayPlugin
{
    using Resto.Front.Api;

    /// <summary>
    /// Контекст плагина SailPlay
    /// </summary>
    public static class PluginContext
    {
        /// <summary>
        /// Терминал, на котором работает плагин
        /// </summary>
        public static Terminal Terminal { get; private set; }

        /// <summary>
        /// Инициализация контекста данными хоста
        /// </summary>
        public static void Initialize()
        {
            Terminal = Resto.Front.Api.PluginContext.Operations.GetHostTerminal();
        }
    }
}
