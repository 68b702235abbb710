/*
 * Plain holder for the player's level, energy and gold values.
 */
namespace ELNEVAN.MagicalBallSort
{
    public class UserData
    {
        public int Level;
        public int Energy;
        public int Gold;


    }

}
