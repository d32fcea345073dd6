/*
 * Builds the set of image objects that an ObjectsSpinner on the same GameObject spins. AddItem
 * instantiates the prefab loaded in Awake, sets its sprite and an "x"+count label, parents it
 * under the mask, hides it and stores it. Run hands the stored images to the spinner, and when the
 * spin ends it destroys them, clears the spinner and calls onDone. Items must therefore be added
 * before Run, and each Run uses them up.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ObjectsSpinner))]
public class DailySpinnerController : MonoBehaviour
{
    private ObjectsSpinner _spinner;

    private LinearAutoMovingGameObject _boostPrefab;

    private readonly List<LinearAutoMovingGameObject> _boostImages = new List<LinearAutoMovingGameObject>();

    [SerializeField] private Transform _mask;

    private void Awake()
    {
        _spinner = GetComponent<ObjectsSpinner>();
        // Resources.Load returns null when nothing is at this path, and AddItem's Instantiate then
        // fails.
        _boostPrefab = Resources.Load<LinearAutoMovingGameObject>("UI/DailySpinnableImage");
    }

    public void Run(Action onDone = null)
    {
        _spinner.Add(_boostImages);

        _spinner.Run(() =>
        {
            // This class's instances are destroyed first, then the spinner drops its own
            // references, then the caller is told.
            Clear();
            _spinner.Clear();
            onDone?.Invoke();
        });
    }

    public void AddItem(Sprite sprite, int count)
    {
        var boostImage = Instantiate(_boostPrefab);

        boostImage.GetComponent<Image>().overrideSprite = sprite;
        // For example, a count of 3 shows "x3".
        boostImage.GetComponentInChildren<TMP_Text>().text = "x" + count;

        // With worldPositionStays false, the prefab keeps its local layout under the mask.
        boostImage.transform.SetParent(_mask, false);
        boostImage.gameObject.SetActive(false);

        _boostImages.Add(boostImage);
    }

    private void AddBoost(int boostId)
    {
        // The sprite is looked up by boost id and added with a count of 1.
        var boostSprite = Resources.Load<Sprite>("Pictures/Boosts/boost_" + boostId);
        AddItem(boostSprite, 1);
    }

    public void Clear()
    {
        // The list is emptied after the destroys so that the next AddItem starts a fresh set.
        foreach (var infiniteMovingGameObjectController in _boostImages)
            Destroy(infiniteMovingGameObjectController.gameObject);

        _boostImages.Clear();
    }

    public Transform GetMask()
    {
        return _mask;
    }
}
