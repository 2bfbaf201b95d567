/*
 * Abstract map object base whose subclasses must implement onRoleStay for a given role.
 */
namespace JalmeDex {
    public abstract class Game_TileMapObj : Data_Obj {
        public abstract void onRoleStay(Game_Role role);
    }
}
