/*
 * Pushes one or two lines of text into six Text components, an idle, on and off copy of each line,
 * so every visual state shows the same words. SetTextRandomly picks one variant from a delimited
 * string and hands it to SetText, while Activate and OnAnimationEnd show and hide the whole
 * GameObject.
 */
using DG.Tweening;
using ZalmeNex;
using UnityEngine;
using UnityEngine.UI;

public class AnimatedTextController: MonoBehaviour
{
    [SerializeField] private Text _firstTextIdle = default;
    [SerializeField] private Text _firstTextOn = default;
    [SerializeField] private Text _firstTextOff = default;
    [SerializeField] private Text _secondTextIdle = default;
    [SerializeField] private Text _secondTextOn = default;
    [SerializeField] private Text _secondTextOff = default;

    public void SetTextRandomly(string text)
    {
        var strings = new string[] {};
        // Variants are separated by " || " and the two lines of a variant by " | ". For example,
        // "Hi | there || Bye" splits into "Hi | there" and "Bye", and picking the first gives the
        // lines "Hi" and "there".
        strings = text.Split(new string[] {" || "}, System.StringSplitOptions.None);
        
        if (strings.Length == 0) return;
        
        string temp = strings[Random.Range(0, strings.Length)];
        var lines = temp.Split(new string[] {" | "}, System.StringSplitOptions.None);
        // A variant with no " | " in it leaves the second line empty.
        SetText(lines[0], lines.Length > 1 ? lines[1] : "");
    }

    public void SetText(string firstLine, string secondLine = "")
    {
        _firstTextIdle.text = firstLine;
        _firstTextOn.text = firstLine;
        _firstTextOff.text = firstLine;
        _secondTextIdle.text = secondLine;
        _secondTextOn.text = secondLine;
        _secondTextOff.text = secondLine;
    }

    public void Activate()
    {
        gameObject.SetActive(true);
    }

    public void OnAnimationEnd()
    {
        gameObject.SetActive(false);
    }
}
