using UnityEngine;
namespace SelvaNex{public class TwoHandGrip:MonoBehaviour{}}
