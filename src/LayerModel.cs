/*
 * Builds Unity layer bitmasks from named layer numbers. MaskIn sets the bit for one layer, and the
 * MaskOut overloads clear one to four layer bits from an existing mask.
 */
using UnityEngine;

public class LayerModel {
    // Layers
    public enum Presets {
        Default = 0,
        TransparentFX = 1,
        IgnoreRaycast = 2,
        Water = 4,
        UI = 5,
        Player = 8,
        Boundary = 9,
        Sky = 10,
        SkyGlare = 11
    }

    public static int All {
        get {
            // This sets bits 0 through 27, so layers 28 to 31 are never included.
            return ((1 << 28)-1);
        }
    }

    // consistent layer flags
    public static int MaskIn(LayerModel.Presets id) { 
        return 1 << (int)id; 
    } 
    public static int MaskOut(int mask, LayerModel.Presets id) { 
        // For example, MaskOut(All, Presets.UI) clears bit 5, which is All minus 32.
        return mask & ~LayerModel.MaskIn(id);
    } 
    public static int MaskOut(int mask, LayerModel.Presets id1, LayerModel.Presets id2) { 
        return mask & ~(LayerModel.MaskIn(id1) | LayerModel.MaskIn(id2));
    } 
    public static int MaskOut(int mask, LayerModel.Presets id1, LayerModel.Presets id2, LayerModel.Presets id3) { 
        return mask & ~(LayerModel.MaskIn(id1) | LayerModel.MaskIn(id2) | LayerModel.MaskIn(id3));
    } 
    public static int MaskOut(int mask, LayerModel.Presets id1, LayerModel.Presets id2, LayerModel.Presets id3, LayerModel.Presets id4) { 
        return mask & ~(LayerModel.MaskIn(id1) | LayerModel.MaskIn(id2) | LayerModel.MaskIn(id3) | LayerModel.MaskIn(id4));
    } 
}
