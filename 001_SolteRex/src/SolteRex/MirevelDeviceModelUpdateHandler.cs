namespace SolteRex
{
}
