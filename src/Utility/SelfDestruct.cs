using LORVEVEX.DamageRelated;
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class SelfDestruct : MonoBehaviour {

	    // Use this for initialization
	    void Start () {
            // One huge hit applied at Start destroys the object through the Damage component,
            // which must be present.
            GetComponent<Damage>().dealDamageStraightToHp(1000000000);
        }
	
	    // Update is called once per frame
	    void Update () {
		
	    }
    }
}
