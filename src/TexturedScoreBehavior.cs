/*
 * Draws the current or best score as a row of digit images hud_0 to hud_9, loaded once in Start
 * and indexed by digit value. OnGUI projects this object's position to screen x and places each
 * digit 40 pixels to the right of the previous one. IsCurrentScore wins over IsBestScore; with
 * both false it shows 0.
 */
using System;
using UnityEngine;

public class TexturedScoreBehavior : MonoBehaviour
{
    public bool IsCurrentScore = true;
    public bool IsBestScore;

    private Texture2D xTexture;
    private Texture2D plusTexture;
    private Texture2D[] numberTextures = new Texture2D[10];

	void Start () 
    {
        for (var i = 0; i < numberTextures.Length; i++)
        {
            numberTextures[i] = (Texture2D)Resources.Load(String.Format("hud_{0}", i), typeof(Texture2D));
        }
	}

	void FixedUpdate () 
	{

	}

    void OnGUI()
    {
        var point = Camera.main.camera.WorldToScreenPoint(transform.position);
        float score = 0;
        if (IsCurrentScore)
        {
            score = TerrainRenderBehavior.userScore;
        }
        else if (IsBestScore)
        {
            score = TerrainRenderBehavior.userMaxScore;
        }        

        // "0" formats a whole number, so a score of 12 draws a 1 and then a 2 at screen x and
        // x+40.
        var strScore = score.ToString("0");
        for (var i = 0; i < strScore.Length; i++)
        {
            var numberChar = strScore[i];
            var number = int.Parse(numberChar.ToString());
            var texture = numberTextures[number];
            // Only x follows the object; every digit is drawn at a fixed y of 50 pixels.
            var textureDrawPoint = new Rect(i*40 + point.x, 50, 40, 40);
            GUI.DrawTexture(textureDrawPoint, texture);
        }


    }
}
