/*
 * The names of the game's scenes, read with nameof when SceneManager loads them.
 */
namespace SYNEDOR.Dorvarel.Core
{
    public enum SYNEDOR_SceneNames
    {
        MainMenu,
        Scenario1_Scene,
        HospitalStationTwin,
        LoadingScene
    }
}
