// Unity builds the plug-ins (its Plugins folder) into the assembly Assembly-CSharp-firstpass, and the game
// names their types by it (GOMessageHandler.GetMemberInfo: "SpriteText, Assembly-CSharp-firstpass"). This
// stand-in's assembly is Plugins, so that name is resolved to it.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

static class Firstpass
{
    [ModuleInitializer]
    internal static void Register()
    {
        AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            new AssemblyName(args.Name).Name == "Assembly-CSharp-firstpass" ? typeof(Firstpass).Assembly : null;
    }
}
