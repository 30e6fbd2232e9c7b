/*
 * Component with empty Start and Update methods; it does nothing.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
	public class StringDistance : MonoBehaviour {

		void Start () {
		
		}
		
		void Update () {
		
		}
	}
}
