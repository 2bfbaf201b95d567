/*
 * Decides, for each Transform and component, what a UI node collector picks up and where it stops
 * going deeper. FilterChildren returns true for nodes with a "1_" name prefix or with a component
 * of a type in FilterTypes. FilterSelf returns true for components to leave out. It applies name
 * rules first, then the per-prefix type pairs, and finally the DefaultCollectType list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class NodeRule_1 : IFilterNodeRule
{
    /// <summary>
    /// FilterSelf keeps components of these types by default. The match is on the exact runtime
    /// type, so a subclass of Text is not covered.
    /// </summary>
    public static readonly List<Type> DefaultCollectType = new List<Type>()
    {
        typeof(Text),
        typeof(InputField),
        typeof(Toggle),
        typeof(Slider),
        typeof(Button),
        typeof(ToggleGroup),
        typeof(Dropdown),
		typeof(SuperScrollView.LoopListView2),
		typeof(SuperScrollView.LoopGridView),
    };
    public static readonly Dictionary<string, Type> PrefixCollectList = new Dictionary<string, Type>()
    {
        {"tr_", typeof(RectTransform)},
        {"img_", typeof(Image)},
    };
    public List<Type> FilterTypes;
    public NodeRule_1()
    {
        var filterTypes = new List<Type>();
        filterTypes.Add(typeof(SuperScrollView.LoopListView2));			// UIPrefab不需要收集子节点的其他类型
        filterTypes.Add(typeof(SuperScrollView.LoopGridView));
        FilterTypes = filterTypes;
    }
    public string Name
    {
        get { return "Rule_1:部分类型不收集子节点"; }
    }

    public bool FilterChildren(Transform trans)
    {
        //UILoopUI不取子控件
        if (trans.name.StartsWith("1_"))
        {
            return true;
        }

        foreach (var type in FilterTypes)
        {
            if (trans.GetComponent(type))
            {
                return true;
            }
        }

        return false;
    }

    public bool FilterSelf(Transform trans, Component comp = null)
    {
        // This check runs first, so every component on a "NODE_" node is kept, including types
        // outside DefaultCollectType.
        if (trans.name.StartsWith("NODE_"))
        {
            return false;
        }

        if (trans.name == "tmpText")// 临时的
            return true;
        
        if (trans.name.StartsWith("0_"))
        {
            return true;
        }
        foreach (var prefix in   PrefixCollectList)
        {
            // The type must match exactly. A node named "img_bg" keeps its Image, while an Outline
            // on the same node falls through to the checks below and is excluded.
            if (trans.name.StartsWith(prefix.Key) && comp != null && comp.GetType() == prefix.Value)
            {
                return false;
            }
        }
        // Type.ToString gives the namespace-qualified name, so a node named "UIPrefab_Node" keeps
        // its own UIPrefab_Node component.
        if (comp != null && comp.GetType().ToString() == trans.name && trans.GetComponent<UIPrefab_Node>() != null)
            return false;
        
        return comp != null ? !DefaultCollectType.Contains(comp.GetType()) : false;
    }
}
