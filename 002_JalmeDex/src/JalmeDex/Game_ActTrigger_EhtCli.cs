/*
 * Tracks a batch of tagged operations and fires one callback once every expected response has
 * arrived. Each tag from the constructor or AddTag raises the expected count, and each complete or
 * error call raises the received count. When the two counts match, check raises _onOk if every tag
 * was completed and _onError otherwise.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
public class BatchOpCount
{
    public void AddTag(string tag)
    {
        ++_tagNum;

        if (_tagList.Contains(tag))
        {
            CommonCode.Ex.log(tag, Color.yellow, "repeat tag : ");
        }


        _tagList.Add(tag);
    }
    HashSet<string> _tagList = new HashSet<string>();


    private int _tagNum;
    private int _resCount;
    public event Action _onOk;
    public event Action _onError;

    public BatchOpCount(params string[] data)
    {
        int length = data.Length;
        // Duplicate tags still raise the expected count, even though the set keeps only one copy
        // of each.
        _tagNum = length;

        for (int i = 0; i < length; ++i)
        {
            if (_tagList.Contains(data[i]))
            {
                CommonCode.Ex.log(data[i], Color.yellow, "repeat tag : ");
            }


            _tagList.Add(data[i]);
        }

    }

    public void complete(string tag)
    {
        if (!_tagList.Contains(tag))
        {
            CommonCode.Ex.log(tag, Color.yellow, "error tag complete : ");
        }


        _tagList.Remove(tag);
        ++_resCount;

        // The test is for equality, so the callbacks fire at most once: on the exact response that
        // reaches the expected count, and not on any call after it.
        if(_resCount == _tagNum)
        {
            check();
        }
    }

    public void error()
    {
        ++_resCount;

        if (_resCount == _tagNum)
        {
            check();
        }
    }

    void check()
    {
        if(_tagList.Count == 0)
        {
            if (_onOk != null)
            {
                _onOk();
            }
        }
        else
        {
            if(_onError != null)
            {
                _onError();
            }
        }

    }
}

public class EhtOffset
{
    public string _key;
    public float _val;

    public EhtOffset(string key, float val)
    {
        _key = key;
        _val = val;
    }
}
}
