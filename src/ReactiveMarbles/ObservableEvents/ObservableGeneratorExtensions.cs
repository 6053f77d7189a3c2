/*
 * Events ignores its host and returns a default, memberless NullEvents; the assembly-level
 * attribute only stores the Type passed to its constructor.
 */
using System;

namespace ReactiveMarbles.ObservableEvents;
internal static class ObservableGeneratorExtensions
{
    public static NullEvents Events<T>(this T eventHost)
    {
        return default(NullEvents);
    }
}

internal struct NullEvents
{
}

[AttributeUsage(AttributeTargets.Assembly)]
internal class GenerateStaticEventObservablesAttribute : Attribute
{
    public GenerateStaticEventObservablesAttribute(Type type) => Type = type;

    public Type Type { get; }
}
