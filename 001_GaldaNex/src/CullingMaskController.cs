/*
 * Edits a Unity layer mask through eight layer toggles, plus Nothing and Everything toggles and a
 * button that shows or hides the toggle group. Initialize writes the toggles from a mask without
 * raising change events. User clicks go through LayerChange, ChangeToNothing or
 * ChangeToEverything, which keep the two summary toggles consistent and report the new mask
 * through OnLayerMaskChanged. The mask is summed from the Layers list, and when all eight layers
 * are on it is reported as -1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class CullingMaskController
{
    private readonly VisualElement Container;
    private readonly Button ShowCulling;
    private readonly GroupBox CallingMask;
    private readonly Toggle Nothing;
    private readonly Toggle Everything;
    private readonly Toggle Default;
    private readonly Toggle TransparentFX;
    private readonly Toggle Ignore_Raycast;
    private readonly Toggle Water;
    private readonly Toggle UI;
    private readonly Toggle IVE_Item;
    private readonly Toggle BelneTec;
    private readonly Toggle IVE_Spline;

    private static int LayerValue(LayerIndex layerIndex)
    {
        // Bit value of a layer: Water, index 4, gives 2^4 = 16.
        return (int)Mathf.Pow(2, (int)layerIndex);
    }

    /// <summary>
    /// Sum of the eight layer bits, 1 + 2 + 4 + 16 + 32 + 256 + 512 + 1024 = 1847; Get compares
    /// against it to detect that every toggle is on.
    /// </summary>
    private readonly int EverythingValue = LayerValue(LayerIndex.Default)
                                           + LayerValue(LayerIndex.TransparentFX)
                                           + LayerValue(LayerIndex.Ignore_Raycast)
                                           + LayerValue(LayerIndex.Water)
                                           + LayerValue(LayerIndex.UI)
                                           + LayerValue(LayerIndex.IVE_Item)
                                           + LayerValue(LayerIndex.BelneTec)
                                           + LayerValue(LayerIndex.IVE_Spline); 

    /// <summary>
    /// Pairs each layer toggle with its index; Value, Initialize and the Nothing and Everything
    /// handlers iterate over it.
    /// </summary>
    private readonly List<(Toggle, LayerIndex)> Layers = new();
    public Action<int> OnLayerMaskChanged;

    public CullingMaskController(TemplateContainer template)
    {
        template.style.display = DisplayStyle.Flex;
        
        Container = template.Q<VisualElement>("Container");
        
        ShowCulling = Container.Q<Button>("culling_btn");
        // The handler reads CallingMask only when clicked, so assigning it after this subscription
        // works.
        ShowCulling.clicked += () =>
        {
           if(CallingMask.style.display == DisplayStyle.Flex)
           {
               CallingMask.style.display = DisplayStyle.None;
               ShowCulling.text = "Show Culling Mask";
           }
           else
           {
               CallingMask.style.display = DisplayStyle.Flex;
               ShowCulling.text = "Hide Culling Mask";
           }  
        };
        CallingMask = Container.Q<GroupBox>("culling_mask");
        
        Nothing = Container.Q<Toggle>("Nothing");
        Nothing.RegisterValueChangedCallback(ChangeToNothing);
        
        Everything = Container.Q<Toggle>("Everything");
        Everything.RegisterValueChangedCallback(ChangeToEverything);
        
        Default = Container.Q<Toggle>("Default");
        Default.RegisterValueChangedCallback(LayerChange);
        
        TransparentFX = Container.Q<Toggle>("TransparentFX");
        TransparentFX.RegisterValueChangedCallback(LayerChange);
        
        Ignore_Raycast = Container.Q<Toggle>("Ignore_Raycast");
        Ignore_Raycast.RegisterValueChangedCallback(LayerChange);
        
        Water = Container.Q<Toggle>("Water");
        Water.RegisterValueChangedCallback(LayerChange);
        
        UI = Container.Q<Toggle>("UI");
        UI.RegisterValueChangedCallback(LayerChange);
        
        IVE_Item = Container.Q<Toggle>("IVE_Item");
        IVE_Item.RegisterValueChangedCallback(LayerChange);

        BelneTec = Container.Q<Toggle>("BelneTec");
        BelneTec.RegisterValueChangedCallback(LayerChange);
        
        IVE_Spline = Container.Q<Toggle>("IVE_Spline");
        IVE_Spline.RegisterValueChangedCallback(LayerChange);


        Layers.Add((Default, LayerIndex.Default));
        Layers.Add((TransparentFX, LayerIndex.TransparentFX));
        Layers.Add((Ignore_Raycast, LayerIndex.Ignore_Raycast));
        Layers.Add((Water,LayerIndex.Water));
        Layers.Add((UI, LayerIndex.UI));
        Layers.Add((IVE_Item, LayerIndex.IVE_Item));
        Layers.Add((BelneTec, LayerIndex.BelneTec));
        Layers.Add((IVE_Spline, LayerIndex.IVE_Spline));
        // The group starts hidden, so the first click shows it.
        CallingMask.style.display = DisplayStyle.None;
    }

    public void Initialize(int layerMask)
    {
        Nothing.SetValueWithoutNotify(layerMask == 0);
        
        Everything.SetValueWithoutNotify(layerMask == -1); // Everything is given
        
        // A toggle is on when OR-ing its bit leaves the mask unchanged, meaning the bit is set:
        // mask 17 turns on Default (1) and Water (16), and -1 turns on all eight.
        foreach (var (toggle, layerIndex) in Layers)
        {
            var combined = layerMask | (1 << (int)layerIndex);
            var isSet = layerMask == combined;
            toggle.SetValueWithoutNotify(isSet);
        }
    }
    
    private LayerMask Get()
    {
        var x = Value();
        // All eight on (1847) becomes -1, which sets all 32 bits; any other sum is returned as is.
        return x == EverythingValue ? -1 :x; // Everything is given
    }

    /// <summary>
    /// Builds display names for the current selection: Everything or Nothing for the two extremes,
    /// otherwise the name Unity gives each set bit, skipping layers without a name.
    /// </summary>
    private List<string> GetLayerList()
    {
        var x = Value();
        if (x == EverythingValue) return new List<string>() { "Everything"};
        if ( x== 0) return new List<string>() { "Nothing" };
        
        // Here x is neither extreme, so Get returns x unchanged.
        var layerMask = Get();
        List<string> layerNames = new();
        for (int i = 0; i < 32; i++)
        {
            if (layerMask == (layerMask | (1 << i)))
            {
                if (!string.IsNullOrEmpty(LayerMask.LayerToName(i)))
                {
                    layerNames.Add(LayerMask.LayerToName(i));
                }
            }
        }

        return layerNames;
    }

    private void ChangeToEverything(ChangeEvent<bool> evt)
    {
        if (evt.newValue)
        {
            Nothing.SetValueWithoutNotify(false);
            // Layer toggles are set without notify so LayerChange does not fire once per toggle;
            // one event then reports -1.
            foreach (var (toggle, index) in Layers)
            {
                toggle.SetValueWithoutNotify(true);
            }
            OnLayerMaskChanged?.Invoke(Get());
        }
        else
        {
            // Unchecking Everything directly is undone; the selection shrinks only by unchecking a
            // layer.
            Everything.SetValueWithoutNotify(true);
        }
    }
    
    private void ChangeToNothing(ChangeEvent<bool> evt)
    {
        if (evt.newValue)
        {
            Everything.SetValueWithoutNotify(false);
            foreach (var (toggle, index) in Layers)
            {
                toggle.SetValueWithoutNotify(false);
            }
            OnLayerMaskChanged?.Invoke(Get());
        }
        else
        {
            // Likewise Nothing cannot be unchecked directly; checking a layer clears it.
            Nothing.SetValueWithoutNotify(true);
        }
    }

    private void LayerChange(ChangeEvent<bool> evt)
    {
        // The clicked toggle already holds its new value, so Get includes the change; Everything
        // turns on only when this check completes all eight (Get returns -1), Nothing only when
        // this uncheck leaves none.
        int x = Get();
        if (evt.newValue)
        {
            Nothing.SetValueWithoutNotify(false);
            Everything.SetValueWithoutNotify(x == -1);
        }
        else
        {
            Nothing.SetValueWithoutNotify(x == 0);
            Everything.SetValueWithoutNotify(false);
        }
        OnLayerMaskChanged?.Invoke(x);
    }

    private int Value()
    {
        // The bits are distinct, so adding them equals OR-ing them: Default and UI on gives 1 + 32
        // = 33.
        int x = 0;
        foreach (var (toggle, index) in Layers)
        {
            if (toggle.value)
            {
                x += LayerValue(index);
            }
        }

        return x;
    }
    private enum LayerIndex
    {
        /// <summary>
        /// Values are layer indices used as bit positions; the explicit numbers skip 3, 6 and 7, so
        /// UI is 5 and BelneTec is 9.
        /// </summary>
        Default,
        TransparentFX,
        Ignore_Raycast,
        Water = 4,
        UI,
        IVE_Item = 8,
        BelneTec,
        IVE_Spline
    }
}
