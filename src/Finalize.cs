using System;

/// <summary>
/// Names a public static parameterless method of the class that GlobalLoader calls when the game
/// is left, to clear the class's static state.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class Finalize : Attribute
{
    public string clear_meth;

    public Finalize(string clear_meth)
    {
        this.clear_meth = clear_meth;
    }
}
