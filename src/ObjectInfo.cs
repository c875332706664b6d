/*
 * Holds player, rank and team data for an object and mirrors its name into nameLabel, both
 * whenever name is set and once in Start.
 */
using UnityEngine;

public class ObjectInfo : MonoBehaviour
{
    public bool isPlayer = false;
    
    public string _name;
    public string name
    {
        get { return _name; }
        set
        {
            _name = value;
            
            if(nameLabel!=null){ nameLabel.Text = _name; }
        }
    }
    
    public SpriteText nameLabel;
    public string rank;
    public string team;

    void Start()
    {
        if(nameLabel!=null){ nameLabel.Text = name; }
    }
}
