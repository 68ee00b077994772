namespace SOLLAVO.Core.Api.Models
{
    public class ImageSize
    {
    }
}
