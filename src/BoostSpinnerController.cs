/*
 * Builds boost icon images for an ObjectsSpinner, runs the spin, and destroys the images when it
 * ends. Run loads one sprite per boost id and creates a copy of the spinnable prefab under the
 * mask for each. It hands the list to the spinner, and in the spinner's completion callback it
 * destroys the images, clears the spinner and then calls onDone.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ObjectsSpinner))]
public class BoostSpinnerController : MonoBehaviour {
    private ObjectsSpinner _spinner;
    private LinearAutoMovingGameObject _boostPrefab;
    private readonly List<LinearAutoMovingGameObject> _boostImages = new List<LinearAutoMovingGameObject>();

    [SerializeField]
    private Transform _mask;

    private void Awake() {
        _spinner = GetComponent<ObjectsSpinner>();
        _boostPrefab = Resources.Load<LinearAutoMovingGameObject>("UI/BoostSpinnableImage");
    }

    public void Run(IEnumerable<int> boostIds, Action onDone) {
        if (boostIds == null) {
            // A null id list returns at once, and onDone is then never called.
            return;
        }

        foreach (var boostId in boostIds) {
            AddBoost(boostId);
        }

        // Any images added earlier through the public AddItem are part of this run's list as well.
        _spinner.Add(_boostImages);
        _spinner.Run(() => {
            Clear();
            _spinner.Clear();
            if (onDone != null) {
                onDone();
            }
        });
    }

    public void AddItem(Sprite sprite) {
        var boostImage = Instantiate(_boostPrefab);
        boostImage.GetComponent<Image>().overrideSprite = sprite;
        // Passing false keeps the prefab's local layout relative to the mask. The copy is left
        // inactive after it is created.
        boostImage.transform.SetParent(_mask, false);
        boostImage.gameObject.SetActive(false);
        _boostImages.Add(boostImage);
    }

    private void AddBoost(int boostId) {
        var boostIcon = Resources.Load<Sprite>("Pictures/Boosts/boost_" + boostId);
        AddItem(boostIcon);
    }

    public void Clear() {
        foreach (var boostImage in _boostImages) {
            Destroy(boostImage.gameObject);
        }

        _boostImages.Clear();
    }

    public Transform GetMask() {
        return _mask;
    }
}
