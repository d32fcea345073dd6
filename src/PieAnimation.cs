/*
 * Spawns a running ball at the epicenter cell, oriented toward a cell maxDistance steps away in
 * the given direction, and destroys it once its time is up. Update only advances time and does not
 * move the container.
 */
using System;
using UnityEngine;

public class PieAnimation : BaseFieldAnimation
{
    private int _startX;
    private int _startY;
    private int _targetX;
    private int _targetY;
    private GameObject _anim;

    public void Init(CellData epicenter, int horDirection, int verDirection, int maxDistance)
    {
        _anim = new GameObject();
        _anim.transform.SetParent(LevelScreen.Instance.GetFieldView().animationLayer);
        
        _anim.transform.localScale = new Vector3(1, 1);
        _startX = 60 * epicenter.col;
        _startY = 60 * epicenter.row;
        // These target endpoints serve only to choose the ball's orientation below.
        _targetX = 60 * (epicenter.col + horDirection * maxDistance);
        _targetY = 60 * (epicenter.row + verDirection * maxDistance);
        _anim.transform.localPosition = new Vector3(_startX, -_startY);
        var prefab = Resources.Load<GameObject>("level/ball");
        var obj = UnityEngine.Object.Instantiate(prefab, _anim.transform);
        obj.transform.localPosition = Vector3.zero;            
        var ball = obj.transform.Find("ball");
        ball.GetComponent<Animator>().Play("ball_run");
        ball.GetComponent<SpriteRenderer>().sortingOrder = 100;

        // Moving right mirrors the ball horizontally. Moving to a lower row index rotates it by
        // -90 and moving to a higher one rotates it by 90, while purely horizontal runs stay
        // unrotated.
        if (_startX < _targetX)
        {
            obj.transform.localScale = new Vector3(-1 * obj.transform.localScale.x, obj.transform.localScale.y);
        }
        if (_startY > _targetY)
        {

            obj.transform.localRotation = Quaternion.Euler(0, 0, -90);
        }
        else if (_startY < _targetY)
        {
            obj.transform.localRotation = Quaternion.Euler(0, 0, 90);
        }

        // Each cell of reach, plus the starting cell, costs 250 time units, so maxDistance 3 gives
        // 1000.
        duration = (maxDistance + 1) * 125 * 2;
    }

    public override void Update(int timePassed)
    {
        time += timePassed;

        if (IsComplete())
        {
            Cleanup();
        }
    }

    private void Cleanup()
    {
        UnityEngine.Object.Destroy(_anim);
    }
}
