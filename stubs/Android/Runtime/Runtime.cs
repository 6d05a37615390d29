// Stands in for Android.Runtime of Mono.Android: JNI handle ownership, the binding attributes, and
// ResourceIdManager, which here hands the app's generated Resource class to the device's resource table.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>Called from the static constructors of the generated Resource class: registers
        /// the calling assembly's resources (ids, layouts, drawables, strings) with the device.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateIdValues()
        {
            Android.StandIn.Resources.Register(Assembly.GetCallingAssembly());
        }
    }
}
