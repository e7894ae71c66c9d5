/// <summary>
/// シーン名（nameof でそのまま SceneManager / LoadingScene に渡すので、値ではなく名前がシーン名と一致している必要がある）
/// </summary>
public enum GameScene
{
    Title,
    Intro,
    Stage02,
    Stage03,
    Stage04,
    Stage05,
    Stage06,
}
