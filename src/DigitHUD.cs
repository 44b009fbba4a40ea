/*
 * Shows a non-negative value on three Image slots, left to right, using theDigits[0..9] for digits
 * and theDigits[10] for empty places, tinted lowColor at or below lowLimit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DigitHUD : MonoBehaviour
{
	public Sprite[] theDigits;
	public Image[] digits;

	string valueSz = "";

	public int value = 0;
	[Space(20)]
	public int lowLimit = 50;

	public Color normalColor;
	public Color lowColor;

	void Update()
	{
		if (value < 0) value = 0;

		valueSz = value.ToString();

		if (value == 0)
		{
			digits[0].sprite = theDigits[10];
			digits[1].sprite = theDigits[10];
			digits[2].sprite = theDigits[10];
		}
		else if (value < 10)
		{
			digits[0].sprite = theDigits[10];
			digits[1].sprite = theDigits[10];
			digits[2].sprite = theDigits[value];
		}
		else
		{
			digits[0].sprite = theDigits[GetDigit(2)];
			digits[1].sprite = theDigits[GetDigit(1)];
			digits[2].sprite = theDigits[GetDigit(0)];
		}

		if (value <= lowLimit)
		{
			digits[0].color = lowColor; digits[1].color = lowColor; digits[2].color = lowColor;
		}
		else
		{
			digits[0].color = normalColor; digits[1].color = normalColor; digits[2].color = normalColor;
		}
	}

	/// <summary>
	/// Returns place k of value, or 10 past its length: for 42, k=2 gives 10, k=1 gives 4 and k=0
	/// gives 2, while 1234 shows as 234.
	/// </summary>
	int GetDigit(int k)
	{
		if (k > valueSz.Length - 1) return 10;
		return ((int)(value / Math.Pow(10, k)) % 10);
	}
}
