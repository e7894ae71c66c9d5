using UnityEngine;

/// <summary>
/// クチナワ半溜めの魂バート弾。付いている弾はスポーン時の重複チェックを行わない（PlayerAttack_ConvertBullet）。
/// </summary>
public class ConvertKuchinawaBullet_Half : MonoBehaviour
{
}
