/*
 * Reads an embedded raw RGB image into a 1024x645 mipmapped texture and gives it to a LogoGUI
 * component on a new GameObject hidden from the hierarchy and inspector. The constructor does all
 * the work.
 */
using UnityEngine;
using System.Reflection;
using System.IO;

namespace TF
{
class Logo
{
    public Logo()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        using Stream stream = assembly.GetManifestResourceStream("TF.Logo.TheForceEngineLogo1.raw");
        using BinaryReader br = new BinaryReader(stream);
        Texture2D texture = new Texture2D(1024, 645, TextureFormat.ARGB32, true);
        for (int h = 0; h < 645; ++h)
            for (int w = 0; w < 1024; ++w)
            {
                // The resource holds 3 bytes per pixel and no alpha, so it needs 1024*645*3 =
                // 1,981,440 bytes, or ReadByte throws EndOfStreamException.
                byte r = br.ReadByte();
                byte g = br.ReadByte();
                byte b = br.ReadByte();
                Color32 color = new Color32(r, g, b, 255);
                // Unity's y=0 is the bottom row, so the first row read (h=0) lands on y=644.
                texture.SetPixel(w, 645 - h - 1, color);
            }
        texture.Apply();
        
        GameObject logoObject = new GameObject();
        logoObject.hideFlags = HideFlags.HideInHierarchy
        | HideFlags.HideInInspector
        | HideFlags.None;

        LogoGUI logoGUI = logoObject.AddComponent<LogoGUI>();
        logoGUI.height = 50;
        logoGUI.pos = new Vector2(100, 100);
        logoGUI.texture = texture;
    }
};
}
