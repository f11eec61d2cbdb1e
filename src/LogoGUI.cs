/*
 * Draws a texture whose top-left corner sits pos pixels in from the bottom-right; it is height
 * pixels tall and keeps the texture's aspect ratio.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LogoGUI : MonoBehaviour {
    public Texture2D texture;
    public Vector2 pos;
    public float height;
    void OnGUI() {
        if (texture != null) {
            GUI.DrawTexture(new Rect(Screen.width-pos.x,Screen.height-pos.y,height*texture.width/texture.height,height),texture);
        }
    }
}
