/*
 * An empty class with only a parameterless constructor and no state.
 */
namespace Stan.SSystem.Shmem
{
  public class ShMem
  {
    public ShMem()
    { }
  }
}
