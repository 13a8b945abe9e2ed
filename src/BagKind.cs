namespace SelvaNex
{
    /// <summary>Tipos de objeto arremessável da Bagunça (visual em BagProps.Build, giro em BagProps.DefaultSpin).
    /// Vai pela rede como byte (BagProj), então a ordem não deve mudar.</summary>
    public enum BagKind : byte
    {
        RollingPin, Baguette, Loaf, Croissant, Needle, Yarn, Crumb, PanLid, WeightPlate, Dumbbell,
        Pan, Pigeon, Duck, CanPiece, Heart, Sachet, Slipper, Fridge, Pineapple, Coxinha,
        Star, Emoji, Plate, Sock, Brick, IceCube, Popsicle, Bubble, Toast
    }
}
