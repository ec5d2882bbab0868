/*
 * Numbers member kinds from 1, so zero matches no named member.
 */
namespace pelrora.LiveUpdate
{
    enum MemberType 
    {
        Line = 1,
        Surface = 2,
        RigidLink = 3,
        Point = 4,
        Volume = 5,
        BeamShellSlicePathLine = 5
    }
}
