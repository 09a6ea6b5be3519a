namespace Fixture
{
    // A member reference on a generic instantiation whose signature has a rank-3 array.
    public static class Grid<T>
    {
        public static int Count(T[,,] cells) => cells.Length;

        public static int CountOne() => Grid<int>.Count(new int[1, 1, 1]);
    }
}
