/// <summary>
/// 敵の攻撃モーションを再生する位置
/// </summary>
public enum EnemyAttackPositionType
{
	AlliesCenter,
	AlliesFrontNear,
	AlliesFrontFar,
	EnemiesCenter,
}
