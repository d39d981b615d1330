// Stands in for the serialization Mono.Android's runtime has: BinaryFormatter works there (the app
// keeps its push journal and its pre-3.3 servers in BinaryFormatter files). .NET 9 and later ship it
// as a separate package (referenced in the csproj) that works once this switch is on; it is set when
// the host's assembly loads, before the app's code can run.
using System;
using System.Runtime.CompilerServices;

namespace Android.Runtime
{
    internal static class BinaryFormatterSwitch
    {
        [ModuleInitializer]
        internal static void Enable() =>
            AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
    }
}
