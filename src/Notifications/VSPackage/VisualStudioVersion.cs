/*
 * Numbers Visual Studio releases upward from zero, so comparing values compares release order.
 */
namespace DevExpress.Notifications.VSPackage {
    enum VisualStudioVersion {
        VS2002 = 0,
        VS2003 = 1,
        VS2005 = 2,
        VS2008 = 3,
        VS2010 = 4,
        VS2012 = 5,
        VS2013 = 6,
        VS2015 = 7,
        VS2017 = 8,
        VS2019 = 9
    }
}
