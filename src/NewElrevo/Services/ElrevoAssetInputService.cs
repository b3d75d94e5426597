using Lunacy.Abstract;
using Lunacy.DTO.Icons;
using System;

namespace NewElrevo.Services
{
    public class ElrevoAssetInputService : IAssetInputService
    {
        public void PointerPress(IAssetData assetData, Action pointerReleasedAction)
        {
        }

        public void Drop(Action postAction)
        {
        }
    }
}
