/*
 * Rotates a photo given as a byte array and returns the rotated bytes.
 */
namespace Gallenex.Mobile.Inspections.Interfaces
{
    public interface IPhotoRotate
    {
        byte[] Rotate(byte[] photo);
    }
}
