using System;

public static class ActionExtensions
{
    /** calls the action if there is one */
    public static void Excute(this Action<string> action, string arg)
    {
        if (action != null)
        {
            action(arg);
        }
    }
}
