using LitJson;
using UnityEngine;

/// <summary>
/// Teaches LitJson the Unity value types and the game's DInt (as its int value): they are written as their plain fields only (their
/// computed properties such as normalized would recurse), and JSON numbers are read into float
/// fields.
/// </summary>
public static class UnityTypeBindings
{
    static bool _registered;

    public static void Register()
    {
        if (_registered)
            return;
        _registered = true;

        JsonMapper.RegisterImporter<double, float>(input => (float)input);
        JsonMapper.RegisterImporter<int, float>(input => input);
        JsonMapper.RegisterImporter<long, float>(input => input);

        JsonMapper.RegisterExporter<float>((v, w) => w.Write((double)v));
        // The game's masked int is saved as its plain value.
        JsonMapper.RegisterExporter<SDG.Int.DInt>((v, w) => w.Write((int)v));
        JsonMapper.RegisterImporter<int, SDG.Int.DInt>(input => input);
        JsonMapper.RegisterExporter<Vector2>((v, w) =>
        {
            w.WriteObjectStart();
            writeProp(w, "x", v.x);
            writeProp(w, "y", v.y);
            w.WriteObjectEnd();
        });
        JsonMapper.RegisterExporter<Vector3>((v, w) =>
        {
            w.WriteObjectStart();
            writeProp(w, "x", v.x);
            writeProp(w, "y", v.y);
            writeProp(w, "z", v.z);
            w.WriteObjectEnd();
        });
        JsonMapper.RegisterExporter<Vector4>((v, w) =>
        {
            w.WriteObjectStart();
            writeProp(w, "x", v.x);
            writeProp(w, "y", v.y);
            writeProp(w, "z", v.z);
            writeProp(w, "w", v.w);
            w.WriteObjectEnd();
        });
        JsonMapper.RegisterExporter<Quaternion>((v, w) =>
        {
            w.WriteObjectStart();
            writeProp(w, "x", v.x);
            writeProp(w, "y", v.y);
            writeProp(w, "z", v.z);
            writeProp(w, "w", v.w);
            w.WriteObjectEnd();
        });
        JsonMapper.RegisterExporter<Color>((v, w) =>
        {
            w.WriteObjectStart();
            writeProp(w, "r", v.r);
            writeProp(w, "g", v.g);
            writeProp(w, "b", v.b);
            writeProp(w, "a", v.a);
            w.WriteObjectEnd();
        });
        JsonMapper.RegisterExporter<Rect>((v, w) =>
        {
            w.WriteObjectStart();
            writeProp(w, "x", v.x);
            writeProp(w, "y", v.y);
            writeProp(w, "width", v.width);
            writeProp(w, "height", v.height);
            w.WriteObjectEnd();
        });
    }

    static void writeProp(JsonWriter w, string name, float val)
    {
        w.WritePropertyName(name);
        w.Write((double)val);
    }
}
