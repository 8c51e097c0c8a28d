/*
 * A fixed set of scene names held as static instances. The private constructor lets only this
 * class create Scene values.
 */
namespace VelteRo
{
    public class Scene
    {
        public static Scene NONE = new Scene("");
        public static Scene ROOT = new Scene("Root");
        public static Scene SELECT_USER = new Scene("SelectUser");
        public static Scene TITLE = new Scene("Title");
        public static Scene INIT = new Scene("Init");
        public static Scene MAIN = new Scene("Main");

        private Scene(string sceneName)
        {
            this.name = sceneName;
        }

        public string name { get; private set; }
    }
}
