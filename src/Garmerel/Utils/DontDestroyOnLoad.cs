using UnityEngine;
 
namespace Garmerel.Utils
{
    // A simple behaviour that prevents the game object from getting cleaned
    // from the scene.

    public class DontDestroyOnLoad : MonoBehaviour
    {
        void Awake()
        {
            // Keeps this object alive across scene loads.
            Object.DontDestroyOnLoad (gameObject);
        }
    }
}
