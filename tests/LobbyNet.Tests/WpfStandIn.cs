using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace LobbyNet.Tests
{
    /// <summary>
    /// Mono has no WPF: the lobby's model classes name Visibility and Storyboard in their fields,
    /// so empty types of those names are made when their assemblies are asked for.
    /// </summary>
    static class WpfStandIn
    {
        static readonly Dictionary<string, Assembly> made = new Dictionary<string, Assembly>();

        static WpfStandIn()
        {
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        }

        /// <summary>Before the first use of a lobby type; the handler is added once.</summary>
        public static void Install()
        {
        }

        static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            if (name != "PresentationCore" && name != "PresentationFramework")
            {
                return null;
            }
            lock (made)
            {
                Assembly assembly;
                if (!made.TryGetValue(name, out assembly))
                {
                    var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
                    var module = builder.DefineDynamicModule(name);
                    if (name == "PresentationCore")
                    {
                        module.DefineEnum("System.Windows.Visibility", TypeAttributes.Public, typeof(int)).CreateType();
                    }
                    else
                    {
                        module.DefineType("System.Windows.Media.Animation.Storyboard", TypeAttributes.Public).CreateType();
                    }
                    made[name] = assembly = builder;
                }
                return assembly;
            }
        }
    }
}
