/*
 * Plain serializable data holders for one dataset: markets with latitude and longitude, creators,
 * channels, robots placed on a plane, layout arrays with separate desktop and mobile variants, and
 * control tuning values. FameDataset is the root that groups them under a schema version and an
 * id. Public fields on [Serializable] classes let field-based serializers fill them.
 */
using System;

namespace Garrito.Universe
{
    [Serializable] public sealed class FameMarket
    {
        public string id,title,city,language,flag;
        public float lat,lon;
    }

    [Serializable] public sealed class FameCreator
    {
        public string id,name,handle,niche,audience,tone,role,seg,portrait,market;
        public int number;
    }

    [Serializable] public sealed class FameChannel
    {
        public string id,name,symbol,color,nativeMark;
    }

    [Serializable] public sealed class FameRobot
    {
        public int id;
        public string label,creator;
        /// <summary>
        /// Position on the x and z axes only; no height is stored.
        /// </summary>
        public float x,z;
    }

    [Serializable] public sealed class FameLayout
    {
        public float[] globeDesktop,globeMobile;
        public float[] studioDesktop,studioMobile;
        public float[] socialsDesktop,socialsMobile;
        public float[] portalDesktop,portalMobile;
        public float[] globeCameraDesktop,globeCameraMobile;
        /// <summary>
        /// The lab entries carry a third array for the overview target.
        /// </summary>
        public float[] labOverviewDesktop,labOverviewMobile,labOverviewTarget;
        public float[] labFloorSize,labFloorPosition;
        public float globeMobileScale,studioMobileScale,socialsMobileScale,portalMobileScale;
    }

    [Serializable] public sealed class FameControls
    {
        /// <summary>
        /// The drag values convert pointer pixels to radians; the lab min/max pairs bound the polar
        /// angle and the zoom.
        /// </summary>
        public float globeDragRadiansPerPixel,labDragRadiansPerPixel,labMinPolar,labMaxPolar,labZoomMin,labZoomMax;
    }

    [Serializable] public sealed class FameDataset
    {
        public int schemaVersion;
        public string id;
        public FameMarket[] markets;
        public FameCreator[] creators;
        public FameChannel[] channels;
        public FameRobot[] robots;
        public FameLayout layout;
        public FameControls controls;
    }
}
