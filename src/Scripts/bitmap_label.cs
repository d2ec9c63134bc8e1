/*
 * Shows a non-negative integer as a row of digit sprites, using the Image components on this
 * object and its children and taking the sprite set for the chosen style from Game.Defines.
 * SetValue hides the whole object for negative values. Otherwise it writes each character of the
 * number into the images from left to right, either padding with leading zeros to fill every image
 * or hiding the images left over.
 */
using UnityEngine;
using UnityEngine.UI;

public class BitmapLabel : MonoBehaviour
{
    public enum Style
    {
        brown = 0,
        blue = 1,
        silver = 2,
        gray = 3,
        gold = 4
    }

    [SerializeField]
    private Style style;

    private Image[] digits;
    [SerializeField]
    private bool showZeroDigits;

    private int numValue;
    private int digitsCount = 1;


    private void Initialize()
    {
        if (digits != null)
            return;
        // Cached once; SetValue also calls this because it may run before Start.
        digits = GetComponentsInChildren<Image>();
    }

    private void Start()
    {
        Initialize();
    }

    public void SetValue(int value)
    {
        gameObject.SetActive(value >= 0);
        if (value < 0)
            return;
        if (digits == null)
            Initialize();
        digitsCount = value.ToString().Length;
        numValue = value;

        string numStr = showZeroDigits ? value.ToString().PadLeft(digits.Length, '0') : value.ToString();

        for (int i = 0; i < digits.Length; i++)
        {
            if (i < numStr.Length)
            {
                // Subtracting 48, the code of '0', turns the characters '0' to '9' into 0 to 9.
                // With 4 images and showZeroDigits, 42 becomes 0042; without it, images 2 and 3
                // are hidden. Numbers longer than the image count keep only their leading digits.
                int digitNumber = numStr[i] - 48;
                digits[i].sprite = GetDigit(digitNumber);
                digits[i].gameObject.SetActive(true);
            } else
            {
                if (showZeroDigits)
                {
                    digits[i].sprite = GetDigit(0);
                } else
                {
                    digits[i].gameObject.SetActive(false);
                }
            }
        }
    }

    private Sprite GetDigit(int idx)
    {
        if (style == Style.brown) return Game.Defines.digits[idx];
        if (style == Style.blue) return Game.Defines.digitsBlue[idx];
        if (style == Style.gray) return Game.Defines.digitsGray[idx];
        if (style == Style.silver) return Game.Defines.digitsSilver[idx];
        if (style == Style.gold) return Game.Defines.digitsGold[idx];
        return null;
    }
}
