namespace LEGO.ModelSDK
{
    /// <summary>
    /// A node holding one value.
    /// </summary>
    public class Node<T>
    {
        public T Value;
    }
}
