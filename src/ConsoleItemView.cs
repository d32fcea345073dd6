/*
 * Component that holds one ConsoleItem together with the Text label and Button that show it.
 */
using Garmerel.Log;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConsoleItemView : MonoBehaviour
{
    public ConsoleItem item;
    public Text label;
    public Button button;
}
