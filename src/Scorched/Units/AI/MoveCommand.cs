/*
 * Moves its unit to Position and immediately clears itself as the unit's active command.
 */
namespace Scorched.Units.AI
{
    public class MoveCommand : Command
    {
        public float Position { get; set; }

        public override void Execute()
        {
            Unit.Move(Position);
            Unit.ClearActiveCommand(this);
        }
    }
}
