/*
 * Serializable key/value pairs; the wrapper starts with an empty list, so items can be added right
 * after construction.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CopyInfo 
{
    public string key;
    public string value;
}

[Serializable]
public class CopyInfoWrapper
{
    public List<CopyInfo> InfoList;
    public CopyInfoWrapper()
    {
        InfoList = new List<CopyInfo>();
    }
}
