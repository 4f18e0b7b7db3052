/*
 * Declares three attributes for fields only. LangId stores an integer code, and NoDoubles and
 * SettingSerialize carry no data.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class LangId : Attribute
{
    public int code;
    public LangId(int c)
    {
        code = c;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class NoDoubles : Attribute
{
    public NoDoubles()
    {

    }
}

[AttributeUsage(AttributeTargets.Field)]
public class SettingSerialize : Attribute
{
    public SettingSerialize()
    {
    }
}
