/*
 * Keeps the animation ids the user owns, grouped by the pet that AnimationLibrary gives for each
 * id. LoadFromSave adds ids through TryAdd, the query methods read the groups, and Clear empties
 * them.
 */
using System.Collections.Generic;
using System.Linq;

public class UserAnimationData
{
    public delegate void OnAddDelegate(int id);
    public event OnAddDelegate OnAdd;
    
    private readonly Dictionary<int, List<int>> _availableAnimationsByPets = new Dictionary<int, List<int>>();
    
    public UserAnimationData()
    {
    }

    public void LoadFromSave(int[] list)
    {
        foreach (var animationSave in list)
        {
            TryAdd(animationSave);
        }
    }

    /// <summary>
    /// Returns false for an id already held, so repeats in a save list are stored once.
    /// </summary>
    private bool TryAdd(int id)
    {
        if(IsEnabled(id))
            return false;
        
        var pet = AnimationLibrary.Instance.GetItem(id).pet;
        
        if (!_availableAnimationsByPets.ContainsKey(pet))
        {
            _availableAnimationsByPets.Add(pet, new List<int>());  
        }
        
        _availableAnimationsByPets[pet].Add(id);
        return true;
    }
    
    public bool IsEnabled(int id)
    {
        var pet = AnimationLibrary.Instance.GetItem(id).pet;
        if(!_availableAnimationsByPets.ContainsKey(pet))
            return false;

        return _availableAnimationsByPets[pet].Contains(id);
    }

    public List<int> GetAllEnabledForPet(int petId)
    {
        // For a known pet this hands back the stored list itself, so a caller's edits change this
        // data; an unknown pet gets a new empty list.
        return !_availableAnimationsByPets.ContainsKey(petId) ? new List<int>() : _availableAnimationsByPets[petId];
    }

    public List<int> GetAllEnabled()
    {
        // A fresh list, so edits to it do not reach the stored groups.
        var result = new List<int>();

        foreach (var dictionaryValue in _availableAnimationsByPets)
        {
            foreach (var variableId in dictionaryValue.Value)
            {
                result.Add(variableId);
            }
        }
        
        return result;
    }

    public void Clear()
    {
        _availableAnimationsByPets.Clear();
    }
}
