/*
 * Downloads a set of bundles while showing a progress bar, and runs a callback once the window
 * closes. Load either checks the internet at once or first waits for DLCManager to signal the end
 * of a background download step. DownloadDecor drops bundles that are null, local or already
 * cached and hands the rest to a ParallelBundleLoader. The loader's progress feeds UpdateProgress,
 * its failure shows a retry state through OnInternetFailed, and its success closes the window
 * after one second. The static event subscription is removed when it fires or when the window is
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garmerel.Native.Crossplatform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class AssetDownloadWindow : WindowController
{
    [SerializeField]
    private TMP_Text _title;
    [SerializeField]
    private Text _description;
    [SerializeField]
    private GameObject _bubble;
    [SerializeField]
    private Button _okBtn;
    [SerializeField]
    private Text _okBtnText;
    [Header("Progress bar")]
    [SerializeField]
    private GameObject _progress;
    [SerializeField]
    private Image _progressImage;
    [SerializeField]
    private Text _progressText;

    // data
    private List<IBundleLoadable> _assetsForLoad;
    private Action _callback;

    private int _currentIndex = 0;
    private int _counter = 0;

    private bool _ignoreEmptyAsset;
    private bool _needWaitDLCManagerEndStep;

    /// <summary>
    /// Options by position: the bundle list, the callback, the ignore-empty flag passed on to the
    /// loader, and whether to wait for DLCManager; removing the button listener before adding it
    /// keeps a single listener if Load runs again.
    /// </summary>
    public override void Load(object[] options)
    {
        base.Load();

        _assetsForLoad = (List<IBundleLoadable>)options[0];
        _callback = (Action)options[1];

        _ignoreEmptyAsset = (bool)options[2];
        _needWaitDLCManagerEndStep = (bool)options[3];

        _title.text = Localization.Instance.locale.windows.assetDownload.title;
        _description.text = Localization.Instance.locale.windows.assetDownload.newDescription;
        _okBtnText.text = Localization.Instance.locale.windows.assetDownload.btnText;

        _progressText.text = string.Empty;
        _okBtn.onClick.RemoveListener(OnOkClick);
        _okBtn.onClick.AddListener(OnOkClick);

        _progress.SetActive(false);

        _okBtn.interactable = false;
        _okBtn.gameObject.SetActive(false);

        if(_needWaitDLCManagerEndStep)
        {
            _progress.SetActive(true);
            UpdateProgress(0, 0);

            // Unsubscribing first keeps a single handler if Load runs more than once.
            DLCManager.OnBackgroundDownloadStepEnd -= DLCManagerEndStep;
            DLCManager.OnBackgroundDownloadStepEnd += DLCManagerEndStep;
        }
        else
        {
            DeviceInfo.CheckInternet(OnOkClick, OnInternetFailed);
        }
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself before the internet check, so later background
    /// steps don't start the download again.
    /// </summary>
    private void DLCManagerEndStep()
    {
        DLCManager.OnBackgroundDownloadStepEnd -= DLCManagerEndStep;
        DeviceInfo.CheckInternet(OnOkClick, OnInternetFailed);
    }

    /// <summary>
    /// Also the OK button's handler, so after a failure a click resets the counter and progress and
    /// retries the whole download without a new internet check.
    /// </summary>
    private void OnOkClick()
    {
        _counter = 0;
        UpdateProgress(0, 0);
        _okBtn.interactable = false;
        DownloadDecor();
    }

    private void OnInternetFailed()
    {
        // The bubble shrinks to zero over 0.3 s, the text swaps to the error strings while it is
        // hidden, then it grows back over the next 0.3 s.
        var sequence = DOTween.Sequence();
        sequence.Insert(0, _bubble.transform.DOScale(Vector3.zero, 0.3f).OnComplete(() => 
        {
            _title.text = Localization.Instance.locale.windows.assetDownload.titleError;
            _description.text = Localization.Instance.locale.windows.assetDownload.newDescriptionError;
        }));
        sequence.Insert(0.3f, _bubble.transform.DOScale(Vector3.one, 0.3f));

        _okBtn.gameObject.SetActive(true);
        _currentIndex = 0;
        _progress.SetActive(false);

        _okBtn.gameObject.SetActive(true);
        _okBtn.interactable = true;
    }

    private void DownloadDecor()
    {
        // Rebuilt on each attempt, so bundles that DLCManager reports as cached by then are left
        // out of a retry.
        var loadList = new List<IBundleLoadable>();
        foreach (IBundleLoadable bundle in _assetsForLoad)
        {
            if (bundle == null)
            {
                continue;
            }
            if (bundle.IsLocal())
            {
                continue;
            }
            if (DLCManager.IsCached(bundle.GetLink()))
            {
                continue;
            }
            loadList.Add(bundle);
        }

        ParallelBundleLoader loader = new ParallelBundleLoader(loadList,
            delegate ()
            {
                StartCoroutine(CloseEnumerator());
            },
            OnInternetFailed,
            UpdateProgress,
            _ignoreEmptyAsset);
        loader.StartLoading();
    }

    private IEnumerator CloseEnumerator()
    {
        yield return new WaitForSeconds(1);
        Close();
    }

    protected override void OnClose()
    {
        base.OnClose();

        if(_callback != null)
        {
            _callback();
        }
    }

    public void UpdateProgress(int loadedCount, float progress)
    {
        // Unity's overloaded equality makes this true once the window is destroyed, so late loader
        // callbacks return without touching destroyed components.
        if (this == null || this.gameObject == null || _assetsForLoad == null)
        {
            Debug.LogWarning("AssetDownloadWindow: slow device");
            return;
        }

        // The bar reappears on the first nonzero progress if it was hidden, as it is after a
        // failure.
        if(_progress.activeSelf == false && progress > 0f)
        {
            _progress.SetActive(true);
        }

        // Finished bundles plus the current fraction, over the whole input list: with 4 bundles, 1
        // loaded and 0.5 progress the fill is 1.5 / 4 = 0.375.
        _progressImage.fillAmount = (loadedCount + progress) / _assetsForLoad.Count;
    }

    private void OnDestroy()
    {
        // Without this, DLCManager's static event would keep a handler pointing at the destroyed
        // window.
        DLCManager.OnBackgroundDownloadStepEnd -= DLCManagerEndStep;
    }
}
