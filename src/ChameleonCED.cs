/*
 * Cell element that recolours the brick in its cell each time the actor manager plays it. Init
 * registers it with the field's actor manager and starts a coroutine that picks the first next
 * colour at the end of the frame. Play applies nextColor to a coloured fixed brick and draws a new
 * one that avoids the colour just used. Clear stops the coroutine and unregisters the actor.
 */
using System.Collections;
using UnityEngine;

public class ChameleonCED : BaseCellElementData, IActor
{
    public ActorManager Manager { get; set; }
    public IChameleonListener chameleonListener;
    public ColorLibItem nextColor;
    private Coroutine _getColorCoroutine;

    public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
    {
        base.Init(parentCell, field, param);
        _field.actorManager.Add(this);
        _getColorCoroutine = SingletonBehavior<MainBehavior>.Instance.StartCoroutine(InitColor());
    }

    /// <summary>
    /// Waiting until the end of the frame means the first colour is picked against the brick in the
    /// cell at that moment, with that brick's colour banned; the listener is then told.
    /// </summary>
    private IEnumerator InitColor()
    {
        yield return new WaitForEndOfFrame();
        nextColor = GetColor(_parentCell.fixedBrick != null ? _parentCell.fixedBrick.color : null);
        
        if (chameleonListener != null)
        {
            chameleonListener.OnColorize();
        }
    }

    /// <summary>
    /// With nonzero luck the luck manager picks, receiving whether luck is positive; at zero a
    /// random level colour is used. The banned colour is passed in both cases.
    /// </summary>
    private ColorLibItem GetColor(ColorLibItem banndColor = null)
    {
        int luck = _field.level.luckManager.GetLuck();

        if (luck != 0)
        {
            return _field.level.luckManager.GetColorToFillCell(_parentCell, luck > 0, banndColor);
        }
        else
        {
            return _field.level.GetRandomColor(banndColor);
        }
    }

    public void Play()
    {
        if (_parentCell.fixedBrick != null && _parentCell.fixedBrick.isColored && nextColor != null)
        {
            _parentCell.fixedBrick.ChangeColor(nextColor);
            nextColor = GetColor(nextColor);

            if (chameleonListener != null)
            {
                chameleonListener.OnColorize();
            }
        }
    }

    public override void Clear()
    {
        if (_getColorCoroutine != null)
        {
            SingletonBehavior<MainBehavior>.Instance.StopCoroutine(_getColorCoroutine);
        }

        _getColorCoroutine = null;
        
        _field.actorManager.Remove(this);
        base.Clear();
    }

    public override CEDParamStruct SaveToObject()
    {
        CEDParamStruct param = new CEDParamStruct();
        param.id = _libItem.id;
        return param;
    }
}
