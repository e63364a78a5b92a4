using UnityEngine;
using DG.Tweening;
namespace UIGF
{
}
