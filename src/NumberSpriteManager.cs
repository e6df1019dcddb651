/*
 * Shows a positive integer with up to two digit sprites, each sprite named after a digit
 * character, then asks the grid to re-lay them out; zero or a negative number hides both.
 */
using UnityEngine;

public class NumberSpriteManager : MonoBehaviour 
{
    public UIGrid grid;
    public UISprite numSpr1;
    public UISprite numSpr2;

	public void SetupNumber (int num)
    {
        if (num > 0)
        {
            // Splits the decimal text into one-character strings, so 47 gives "4" and "7"; digits
            // past the second are not shown.
            string[] str = System.Array.ConvertAll(num.ToString().ToCharArray(), c => c.ToString());
            numSpr1.gameObject.SetActive(true);
            numSpr1.spriteName = str[0];
            numSpr1.MakePixelPerfect();
            if (str.Length > 1)
            {
                numSpr2.gameObject.SetActive(true);
                numSpr2.spriteName = str[1];
                numSpr2.MakePixelPerfect();
            }
            else
            {
                numSpr2.gameObject.SetActive(false);
            }
            grid.repositionNow = true;
        }
        else
        {
            numSpr1.gameObject.SetActive(false);
            numSpr2.gameObject.SetActive(false);
        }
    }
}
