/*
 * Drives a vertical scroll view that lets the player set a selected producer's output, either on a
 * 0–10 percentage scale or as an Off/On switch, and shows the grid frequency on a colored display.
 * SetProducer picks the mode, fills the pooled labels through SetMode and SetValues, and places
 * the scroll position while updateProducer is false, so the setup does not write back to the
 * producer. After that, each scroll change goes through the Awake listener into UpdateProduction,
 * which writes the producer data, dispatches NValueAdjusterChanged and calls UpdateHz. The Hz
 * setter decides flashing and the hint arrow, and Update draws the flash cycle only while isOpen
 * is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using Zalvivo;
using Zalvivo.Behaviours.Entities;

using SollaVik;
using Zalvivo.Data;
using Zalvivo.Managers;
using Zalvivo.UI;
using UnityEngine;
using UnityEngine.UI;

///Component for adjusting power of power plants
///scroll view for adjusting the production percentage, this is node
public class PowerAdjuster : MonoBehaviour
{
    ///Get the input playerControl object to update the production adjusting
    [SerializeField] private ScrollRect scrolRect;

    ///Text for displaying the production value on the adjuster
    [SerializeField] private Text mainValueText;
    [SerializeField] private Text decimalValueText;
    [SerializeField] private Text noDecimalValueText;
    [SerializeField] private Text onOffText;

    ///The ui panel parent for the adjuster, animate between different mode
    [SerializeField] private RectTransform valueAdjuster;
    [SerializeField] private RectTransform onOffAdjuster;

    ///The Wind turbines dont have scrollView, instead they have a on/off buttons made with a rotaing arrows
    [SerializeField] private RectTransform hintArrow;

    /// <summary>
    /// Bounds in seconds for the dark phase of the warning flash; the Hz setter moves it from the
    /// max toward the min as the frequency drifts further.
    /// </summary>
    public static float maxFlashOffTime = 1f;
    public static float minFlashOffTime = 0.1f;

    [SerializeField] private Image hzDisplay;
    [SerializeField] private Image glow;

    ///List all possible values for the scroll view, refferd to anchorminy on the scroll bar
    [SerializeField] private Text labelPrefab;
    [SerializeField] private Transform labelContainer;
    [SerializeField] private ScrollRectSimpleSnap snapper;

    public enum Mode
    {
        OnOff,
        Percentage
    }

    /// <summary>
    /// Highest label index the scroll position maps to: label count minus one in on/off mode (1 for
    /// Off/On), or -1 in percentage mode, where SetValueText formats the value instead of reading a
    /// label.
    /// </summary>
    private int _snap;

    /// <summary>
    /// Shared by every instance because it is static. The localization callbacks overwrite these
    /// entries, but SetValues copies the strings into the labels, so text that arrives after a
    /// SetMode(Mode.OnOff) only shows on the next one.
    /// </summary>
    private static string[] onOff = new[] { "Off", "On" };
    private static string[] defaults = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" };
    /// <summary>
    /// True until the first SetValue, which places the scroll through the SetPosition coroutine
    /// instead of setting it directly.
    /// </summary>
    private bool firstTime;

    public bool isOpen { get; set; }

    /// <summary>
    /// Stores the value scaled to 0–10, so 0.45 becomes 4.5. Only the on/off layout shows it as
    /// text; the percentage layout takes its text from the scroll position.
    /// </summary>
    public float Production
    {
        set
        {
            _production = Mathf.Clamp01(value) * 10f;

            if (!_isUserEditable)
                SetValueText(value);
        }
    }

    private float _production;
    private bool _on;
    private bool isFlashing;
    private float nextOffTime;
    private float nextOnTime;
    private bool currentFlashState;

    /// <summary>
    /// Switches between the percentage layout (on/off panel hidden, value panel at x -2, labels 40
    /// high) and the on/off layout (on/off panel shown, value panel at x 82, labels 70 high). Only
    /// labels already in the pool are resized; labels that SetValues creates later keep the
    /// prefab's height.
    /// </summary>
    public bool IsUserEditable
    {
        set
        {
            _isUserEditable = value;
            var height = 40f;
            if (value)
            {
                onOffAdjuster.gameObject.SetActive(false);
                valueAdjuster.transform.localPosition = new Vector3(-2, valueAdjuster.transform.localPosition.y, valueAdjuster.transform.localPosition.z);
            }
            else
            {
                onOffAdjuster.gameObject.SetActive(true);
                valueAdjuster.transform.localPosition = new Vector3(82, valueAdjuster.transform.localPosition.y, valueAdjuster.transform.localPosition.z);
                height = 70f;
            }

            //Toggle the layout element
            foreach (Text text in _labels)
                text.GetComponent<LayoutElement>().preferredHeight = height;
        }
    }

    /// <summary>
    /// Any unbalanced status turns flashing on, with a dark phase that shrinks as the frequency
    /// moves away from perfectHz. A deviation of half the span from perfectHz to maxHz gives level
    /// 0.5 and a 0.5 s off time, and a deviation at or beyond the full span clamps to 0.1 s.
    /// </summary>
    public float Hz
    {
        set
        {
            _hz = value;
            HzMonitor.HzBalanceStatus status = HzMonitor.GetStatus(_hz);
            if (status != HzMonitor.HzBalanceStatus.Balanced)
            {
                isFlashing = true;
                var flashOffLevel = Mathf.Abs(_hz - HzMonitor.perfectHz) / (HzMonitor.maxHz - HzMonitor.perfectHz);
                flashOffTime = Mathf.Clamp((1.0f - flashOffLevel) * maxFlashOffTime, minFlashOffTime, maxFlashOffTime);
            }
            else
                isFlashing = false;

            // The arrow is hidden for an exact value of 100; otherwise it has rotation 0 when
            // under, is turned 180 degrees when over, and is hidden when balanced.
            if (_hz == 100f)
                hintArrow.gameObject.SetActive(false);
            else
            {
                if (status == HzMonitor.HzBalanceStatus.Under)
                {
                    hintArrow.gameObject.SetActive(true);
                    hintArrow.localRotation = Quaternion.Euler(new Vector3(0, 0, 0f));
                }
                else if (status == HzMonitor.HzBalanceStatus.Over)
                {
                    hintArrow.gameObject.SetActive(true);
                    hintArrow.localRotation = Quaternion.Euler(new Vector3(0, 0, 180f));
                }
                else
                    hintArrow.gameObject.SetActive(false);
            }
        }
    }

    private bool _isUserEditable = true;

    public bool On
    {
        set { _on = value; }
    }

    ///Get the powerplant object and set the slider to be at the right place
    public void SetProducer(ProducerBehaviour producer)
    {
        // The producer is stored even when null, which makes later scroll events in
        // UpdateProduction return early; the info panel's Hide passes null to detach the adjuster
        // this way.
        _producer = producer;
        if (_producer == null) return;

        // Scroll changes caused by the setup below still reach UpdateProduction, which skips them
        // while this is false, so the producer's stored values are not overwritten while the
        // slider is placed.
        updateProducer = false;
        gameObject.SetActive(true);

        IsUserEditable = producer.Data.UserEditable;

        //Animate to correct position
        if (producer.Data.UserEditable)
        {
            SetMode(Mode.Percentage);
            // Dividing by 100 gives the 0–1 position, e.g. 70 becomes 0.7, and SetValue inverts it
            // for the scroll's vertical axis.
            SetValue((producer.Data.PotentialProduction) / 100f);
        }
        else
        {
            SetMode(Mode.OnOff);
            // On/off producers snap to 0 or 1, and Production still receives the potential output
            // so the value text can show it.
            SetValue(producer.Data.On ? 1 : 0);
            Production = (producer.Data.PotentialProduction) / 100f;
        }

        UpdateHz();

        updateProducer = true;
    }

    //Once the user dragged the panel, update the powerplants prodution and radial charts
    private void UpdateProduction(float value)
    {
        // A null producer means the adjuster is detached, and updateProducer is false while
        // SetProducer or SetPosition places the scroll.
        if (_producer == null) return;
        if (!updateProducer) return;

        //Update the PowerPlantBehavior
        if (_producer.Data.UserEditable)
        {
            // Editable producers store the 0–1 scroll value directly, with 0 at the top of the
            // scroll.
            _producer.Data.ProductionPercentage = value;
            //Inform systems that the production has changed.
            var msg = new NValueAdjusterChanged();
            msg.value = value;
            msg.binary = false;
            Messenger.Dispatch(msg);
        }
        else
        {
            Production = (_producer.Data.PotentialProduction) / 100f;
            // Rounds to the nearest switch state, so 0.6 turns the producer on and 0.4 turns it
            // off; the message carries that rounded 0 or 1.
            _producer.Data.On = Mathf.RoundToInt(value) == 1;
            On = _producer.Data.On;

            var msg = new NValueAdjusterChanged();
            msg.value = Mathf.RoundToInt(value);
            msg.binary = true;
            Messenger.Dispatch(msg);
        }

        UpdateHz(value);
    }

    //if value is larger than -1, this is a action for changing the slidergrPanel(the user does dragging on the panel.)
    public void UpdateHz(float value = -1.0f)
    {
        // _producer is read without a null check, so it must be set. The default -1 means the
        // stored ProductionPercentage is read instead of a fresh drag value.
        float production;

        if (value > -1)
            production = value;
        else
            production = _producer.Data.ProductionPercentage;

        // Rounds to whole percent, so 0.004 counts as 0 and switches an editable producer off,
        // while 0.006 rounds to 1 and keeps it on.
        float tempProduction = Mathf.Round(production * 100);

        //Set the On flag
        if (_producer.Data.UserEditable)
            On = tempProduction != 0;

        // Passing the producer's current frequency through the Hz setter refreshes flashing and
        // the hint arrow.
        Hz = _producer.Hz;
    }

    private float _hz = 50.0f;

    private ProducerBehaviour _producer;
    private bool updateProducer;
    private List<Text> _labels = new List<Text>();

    private void Update()
    {
        // Runs only while the info panel marks the adjuster open. The display goes black and
        // flashing stops when an on/off producer is switched off or the frequency color is black;
        // otherwise the glow alternates, on for flashOnTime and off for flashOffTime.
        if (!isOpen) return;

        //Reset panel
        Color hzColor = HzMonitor.GetHzColor(_hz);
        if ((!_on && !_isUserEditable) || hzColor == ColorManager.instance.black)
        {
            hzDisplay.color = ColorManager.instance.black;
            isFlashing = false;
            glow.enabled = false;
        }
        else
        {
            if (!isFlashing)
            {
                currentFlashState = false;
                glow.enabled = false;
            }
            else if (nextOnTime < HyperTime.time)
            {
                // Start of a flash: with flashOffTime 0.5 at time 10, the glow turns off at 10.1
                // and the next flash starts at 10.6. Each start also dispatches NFlashingWarning.
                currentFlashState = true;
                nextOnTime = HyperTime.time + flashOnTime + flashOffTime;
                nextOffTime = HyperTime.time + flashOnTime;
                NFlashingWarning msg = new NFlashingWarning();
                msg.owner = null;
                Messenger.Dispatch(msg);
                glow.enabled = true;
            }
            else if (nextOffTime < HyperTime.time)
            {
                // End of a flash: the next start is one off phase away, and nextOffTime is pushed
                // past it so this branch waits for that start.
                currentFlashState = false;
                nextOnTime = HyperTime.time + flashOffTime;
                nextOffTime = HyperTime.time + flashOnTime + flashOffTime;
                glow.enabled = false;
            }

            if (currentFlashState)
                hzDisplay.color = ColorManager.instance.redFlash;
            else
                hzDisplay.color = hzColor;
        }
    }

    /// <summary>
    /// Splits the text at '.' into whole and decimal parts shown by separate Text fields. "10" has
    /// two digits and uses the no-decimal field, "0" alone shows only the main field, and "3" shows
    /// "3" with ",0" because a missing decimal part defaults to "0".
    /// </summary>
    private void SetValueText(float v)
    {
        v = Mathf.Clamp01(v);
        // In percentage mode _snap is -1, so 0.45 formats as 4.5; with snapping, the label at
        // round(v * _snap) is shown. The on/off layout shows the stored 0–10 production with one
        // decimal.
        var txt = _isUserEditable ? //user editable level does not use on/off labels
            (_snap >= 0 ? _labels[Mathf.RoundToInt(v * _snap)].text : string.Format("{0,1:#0.#}", v * 10f))
            : _production.ToString("0.0");

        string[] vs = txt.Split('.');

        string main = vs[0];
        string post = vs.Length > 1 ? vs[1] : "0";

        if (main.Length > 1)
        {
            decimalValueText.enabled = false;
            mainValueText.enabled = false;
            noDecimalValueText.enabled = true;

            noDecimalValueText.text = main;
        }
        else if (main.Equals("0") && post.Equals("0"))
        {
            decimalValueText.enabled = false;
            mainValueText.enabled = true;
            noDecimalValueText.enabled = false;

            mainValueText.text = main;
        }
        else
        {
            noDecimalValueText.enabled = false;
            mainValueText.enabled = true;
            decimalValueText.enabled = true;

            mainValueText.text = main;
            decimalValueText.text = "," + post;
        }
    }

    /// <summary>
    /// Scroll input is disabled while the game clock is paused and enabled again by OnPlaying.
    /// </summary>
    private void OnPaused()
    {
        //Disable events on the scroll rect
        if (scrolRect != null)
            scrolRect.enabled = false;
    }

    private void OnPlaying()
    {
        if (scrolRect != null)
            scrolRect.enabled = true;
    }

    private void Awake()
    {
        HyperTime.OnPaused += OnPaused;
        HyperTime.OnPlaying += OnPlaying;

        // Normalized position 1 is the top, so the value is inverted: y 1 means 0 and y 0 means 1.
        // In on/off mode, y 0.3 gives 0.7, which rounds to 1 with _snap 1 and picks the "On"
        // label.
        scrolRect.onValueChanged.AddListener(value =>
        {
            if (!_isUserEditable)
                onOffText.text = _labels[Mathf.RoundToInt((1 - Mathf.Clamp01(value.y)) * _snap)].text;
            else
                SetValueText(1 - value.y);

            UpdateProduction(Mathf.Clamp01(1 - value.y));
        });

        firstTime = true;

        gameObject.SetActive(false);
        gameObject.SetActive(true);

        hintArrow.gameObject.SetActive(false);
        labelPrefab.gameObject.SetActive(false);
        // Localized texts replace the Off and On entries of the shared onOff array when they
        // arrive.
        Loc.Get(1014, OnLocalizeOff);
        Loc.Get(1015, OnLocalizeOn);

        // Starts in percentage mode, so the label pool holds the 0–10 set before any producer is
        // assigned.
        SetMode(Mode.Percentage);
    }

    private void OnDestroy()
    {
        // Removes the static HyperTime handlers so a destroyed adjuster is not called back.
        HyperTime.OnPaused -= OnPaused;
        HyperTime.OnPlaying -= OnPlaying;
    }

    private void OnLocalizeOff(string str)
    {
        onOff[0] = str;
    }

    private void OnLocalizeOn(string str)
    {
        onOff[1] = str;
    }

    public void SetMode(Mode mode)
    {
        // On/off mode snaps the scroll to its two labels; percentage mode shows 0–10 without
        // snapping. Values outside the enum throw.
        switch (mode)
        {
            case Mode.OnOff:
                SetValues(onOff, true);
                break;
            case Mode.Percentage:
                SetValues(defaults, false);
                break;
            default:
                throw new ArgumentOutOfRangeException("mode", mode, null);
        }
    }

    #region gui values

    private void SetValues(string[] labels, bool snap)
    {
        // Reuses pooled labels before creating new ones. Switching from the 11 percentage labels
        // to the 2 on/off labels rewrites the first 2 and hides the other 9, and switching back
        // reuses all 11 without new instances.
        var labelCount = labels.Length;
        var pooledCount = _labels.Count;
        // The snapper and _snap get the same step count, so the scroll snapping and the label
        // index lookups agree.
        _snap = snapper.snapSteps = snap ? labelCount - 1 : -1;

        //Pool of gui labels
        var upper = labelCount <= pooledCount ? labelCount : pooledCount;
        int j;
        for (j = 0; j < upper; j++) //Use existing labels
        {
            _labels[j].text = labels[j];
            _labels[j].transform.SetAsLastSibling();
            _labels[j].gameObject.SetActive(true);
        }
        for (; j < labelCount; j++) //Need more labels: create more
        {
            _labels.Add(Instantiate(labelPrefab));
            _labels[j].transform.SetParent(labelContainer);
            _labels[j].transform.localScale = Vector3.one;
            _labels[j].text = labels[j];
            _labels[j].transform.SetAsFirstSibling();
            _labels[j].gameObject.SetActive(true);
        }
        for (; j < pooledCount; j++) //Too many labels: hide excess
        {
            _labels[j].gameObject.SetActive(false);
        }

        // Rebuilds the canvas layout now, so the content matches the new label set within this
        // frame.
        Canvas.ForceUpdateCanvases();
    }

    public void SetValue(float value)
    {
        // Takes a 0–1 value and inverts it for the scroll, where 1 is the top. After the first
        // call, setting the position directly fires the scroll listener, so SetProducer clears
        // updateProducer around it.
        if (firstTime)
        {
            StartCoroutine(SetPosition(1 - value));
            firstTime = false;
        }
        else
            scrolRect.verticalNormalizedPosition = 1 - value;
    }

    /// <summary>
    /// The glow lasts flashOnTime per flash; the Hz setter replaces flashOffTime whenever the
    /// frequency is unbalanced.
    /// </summary>
    private float flashOnTime = 0.1f;
    private float flashOffTime = 1f;

    private IEnumerator SetPosition(float value)
    {
        // Hides the content for one frame before placing it, with updateProducer false so the
        // change does not reach the producer. It then writes the value text directly and shows the
        // content again.
        scrolRect.content.gameObject.SetActive(false);
        yield return null;
        updateProducer = false;
        scrolRect.verticalNormalizedPosition = value;
        updateProducer = true;
        SetValueText(1 - value);
        scrolRect.content.gameObject.SetActive(true);
    }

    #endregion
}
