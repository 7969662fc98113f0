// Stand-in for Android.Runtime (Mono.Android): the marker put on enum parameters of bound Java methods.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
