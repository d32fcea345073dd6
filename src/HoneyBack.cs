/*
 * Shows one background sprite for a honey state: state 1 activates _bgs[0], state 2 activates
 * _bgs[1], and so on, while the others are hidden. A state of 0 or less changes nothing.
 */
using UnityEngine;

public class HoneyBack : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer[] _bgs;
    
    public HoneyBack()
    {
    }

    public void UpdateState(int state)
    {
        state--;
        
        if (state < 0)
        {
            return;
        }
        
        for (int i = 0; i < _bgs.Length; i++)
        {
            if (i == state)
            {
                _bgs[i].gameObject.SetActive(true);    
            }
            else
            {
                _bgs[i].gameObject.SetActive(false);
            }
        }
    }
}
