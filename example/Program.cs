// Does the front host's part and no more: hands the plug-in the host log and operations, creates it
// as the host does once its licence check has passed, and disposes it after a line on standard input.
namespace Example
{
    using System;

    using Resto.Front.Api;

    public static class Program
    {
        public static void Main(string[] args)
        {
            PluginContext.Log = new ConsoleLog();
            PluginContext.Operations = new HostOperations(
                new Terminal { Id = Guid.NewGuid(), Name = args[0] },
                new Restaurant { Name = args[1], DepartmentCode = args[2] });
            var plugin = new Plugin.EntryPoint();
            Console.ReadLine();
            plugin.Dispose();
        }
    }
}
