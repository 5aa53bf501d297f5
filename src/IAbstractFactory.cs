namespace MinoTia.aFine.Utils
{
    /// <summary>
    /// Generic Abstract Factory Interface (using object type for complete type freedom)...
    /// </summary>
    public interface IAbstractFactory
    { 
        //Abstract Factory methods...
        object CreateObject( object param ); 
    }
    
}
