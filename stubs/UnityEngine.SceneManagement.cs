// Stand-in for UnityEngine.SceneManagement: the host loads a scene whose objects it builds in code.
using System;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name { get; internal set; }
}

public enum LoadSceneMode
{
    Single
}

public static class SceneManager
{
    public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

    // Destroys the loaded scene's objects, lets build create the new scene's (their Awake included), raises
    // sceneLoaded, then runs the first frame, where their Start is called.
    public static void LoadScene(string sceneName, Action build)
    {
        foreach (var go in GameObject.SceneObjects())
            go.Destroyed = true;
        GameObject.Roots.Clear();
        build();
        sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
        PlayerLoop.RunFrame();
    }
}
