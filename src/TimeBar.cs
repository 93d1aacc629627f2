/*
 * Holds the time bar's label, fill image and icon, and caches the fill width at Start to position
 * the icon.
 */
using static NetworkServer;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TimeBar : MonoBehaviour
{
    public TMP_Text timeText;
    public Image timeProgress;
    public RectTransform icon;
    public float timeProgressWidth;


    private void Start()
    {
        timeProgressWidth = timeProgress.rectTransform.rect.width;
    }



}
