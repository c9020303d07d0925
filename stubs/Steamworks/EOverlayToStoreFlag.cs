// Stand-in for Steamworks.EOverlayToStoreFlag: how the overlay store page opens.
namespace Steamworks
{
    public enum EOverlayToStoreFlag
    {
        k_EOverlayToStoreFlag_None = 0,
        k_EOverlayToStoreFlag_AddToCart = 1,
        k_EOverlayToStoreFlag_AddToCartAndShow = 2
    }
}
