using UnityEngine.InputSystem;

namespace GameHostProgram
{
    /// <summary>The game's input actions and their key bindings (the project's .inputactions asset): the one place that defines them.</summary>
    public static class InputBindings
    {
        public static InputActionAsset Create()
        {
            var asset = UnityEngine.ScriptableObject.CreateInstance<InputActionAsset>();
            asset.name = "GameInputActions";

            InputActionMap player = asset.AddActionMap("Player");
            player.AddAction("Move", InputActionType.Value).AddCompositeBinding(Key.UpArrow, Key.DownArrow, Key.LeftArrow, Key.RightArrow);
            player.AddAction("Shot").AddBinding("<Keyboard>/z");
            player.AddAction("ConvertShot").AddBinding("<Keyboard>/x");
            player.AddAction("Bomb").AddBinding("<Keyboard>/c");
            player.AddAction("Pause").AddBinding("<Keyboard>/escape");

            InputActionMap ui = asset.AddActionMap("Title_UI");
            ui.AddAction("Navigate", InputActionType.Value).AddCompositeBinding(Key.UpArrow, Key.DownArrow, Key.LeftArrow, Key.RightArrow);
            ui.AddAction("Submit").AddBinding("<Keyboard>/enter").AddBinding("<Keyboard>/z");
            ui.AddAction("Cancel").AddBinding("<Keyboard>/x").AddBinding("<Keyboard>/backspace");
            ui.AddAction("Pause").AddBinding("<Keyboard>/escape");
            ui.AddAction("TextNext").AddBinding("<Keyboard>/enter").AddBinding("<Keyboard>/z");
            return asset;
        }
    }
}
