/*
 * Launches a set of child props outward as free physics bodies, for example when the owner breaks
 * apart.
 */
using UnityEngine;

public class PropEjector : MonoBehaviour
{
    public float ejectForce = 1.0f, scatterForce = 5f;

    private Transform[] propRoots;
    private Rigidbody[] propRBs;

    private void Awake()
    {
        propRoots = new Transform[transform.childCount];
        propRBs = new Rigidbody[transform.childCount];

        for( int i=0; i<transform.childCount; i++ )
        {
            propRoots[i] = transform.GetChild( i );
            // Passing true also finds rigidbodies on inactive children, which Eject then switches
            // on.
            propRBs[i] = propRoots[i].GetComponentInChildren <Rigidbody>( true );
        }
    }
    
    public void Eject( Vector3 velocity )
    {
        for( int i=0; i<propRBs.Length; i++ )
        {
            // Unparenting stops the props from following the owner after launch.
            propRBs[i].transform.parent = null;
            propRBs[i].gameObject.SetActive( true );

            propRBs[i].isKinematic = false;

            Vector3 scatter = new Vector3(
                Random.Range( -scatterForce, scatterForce ),
                scatterForce * Random.value, 
                0
            );

            // With scatterForce 5 and ejectForce 1, sideways speed is -5 to 5 and upward speed 2
            // to 7, plus the given velocity.
            propRBs[i].velocity = ( velocity + scatter + Vector3.up * 2.0f ) * ejectForce;
        }
    }
}
