using Jalnetia.Math;
using Jalnetia.Graphics;
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    /**
     * @brief This interface is used to report progress back to the caller
     *        during the execution of long lasting tasks.
     */
    [ComVisible(true)]
    [Guid("3D068513-3338-30C4-A7B5-2BD67427E81C")]
    public interface IEONProgressReporter
    {
        /**
         * @brief This function is called when there is idle time in the executed
         *        tasks that can be used to pump a message queue
         */
        void PumpMessages();

        /**
         * @brief Called to specify what percent of the total task is already done
         * @param[in] percent A value between 0 .. 100 of percent completed
         */
        void SetPercentComplete(uint percent);

        /**
         * @brief Returns the percent complete value already set by SetPercentComplete()
         * @return Returns a value between 0 .. 100
         */
        uint GetPercentComplete();

        /**
         * @brief Called to set a user displayable message text describing the task being executed
         * @param[in] text The user displayable message text to set
         */
        void SetMessageText(string text);

        /**
         * @brief Used to query if the user wants to cancel the operation
         * @retval true if the user wants to cancel the operation, false otherwise
         */
        bool WantToCancel();
    }

  /// <summary>
  /// The Guid fixes this interface's identity for COM clients, and COM binds members by their slot
  /// order, so members here must not be reordered, removed or inserted in the middle without a new
  /// Guid. Append new members at the end.
  /// </summary>
  [ComVisible(true)]
  [Guid("521A02D2-7406-394E-BFF0-8E7B373D4BDA")]
  public interface ISceneBuilder
  {
    /// <summary>
    /// Resources such as materials, geometry and textures are addressed through
    /// SceneResourceLocator values. Objects are addressed through SceneHierarchy paths.
    /// </summary>
    SceneMaterialBase QueryMaterial(SceneResourceLocator material);

    SceneResourceLocator GetMaterialLocator(string shortName);

    SceneResourceLocator GetTextureLocator(string shortName);

    /// <summary>
    /// Loads builder state from an existing file. PersistToFile writes it back out and can report
    /// progress and cancellation through the given reporter.
    /// </summary>
    void InitFromFile(string fileName);
    void PersistToFile(string fileName, ISceneBuilderSaveSettings saveSettings, IEONProgressReporter pReporter);

    /// <summary>
    /// The transform and offset are passed separately so an object's placement and its local offset
    /// stay distinct.
    /// </summary>
    void CreateDummyObject(string name, SceneHierarchy location, SceneTransform transform, SceneTransform offset, bool dof);

    void CreateCamera(SceneCamera pCamera, SceneHierarchy location, SceneTransform transform, SceneTransform offset, bool setAsActive);

    /// <summary>
    /// Two overloads let callers name the camera's location either as a SceneHierarchy or as a
    /// string path.
    /// </summary>
    void SetActiveCamera(SceneHierarchy cameraLocation, SceneCamera pCamera);
    void SetActiveCamera(string cameraLocation, SceneCamera pCamera);

    /// <summary>
    /// The geometry and material arguments are locators, so IsGeometryCreated and IsMaterialCreated
    /// can be used to check them before this call.
    /// </summary>
    void CreateObject(string name, SceneResourceLocator geometry, SceneResourceLocator material, SceneHierarchy location, SceneTransform transform, SceneTransform offset, bool dof);
    void SetObjectMaterial(SceneResourceLocator matName, SceneHierarchy obj);
    void SetObjectGeometry(SceneResourceLocator geometry, SceneHierarchy obj);

    void CreateLight(SceneLight light, SceneHierarchy location, SceneTransform transform, SceneTransform offset);

    void CreateTexture(SceneTextureBase texture);

    void CreateGeometry(Geometry pGeo);
    /// <summary>
    /// The stream is a COM IStream, so native hosts can pass data without a managed Stream.
    /// </summary>
    void CreateGeometryFromStream(string name, System.Runtime.InteropServices.ComTypes.IStream s);
    void CreateGeometryFromFile(string name, string sourceFile);

    void CreateMaterial(SceneMaterialBase pBaseMaterial);

    bool IsMaterialCreated(SceneResourceLocator locator);
    bool IsGeometryCreated(SceneResourceLocator locator);
    bool IsTextureCreated(SceneResourceLocator locator);

    void CreateObjectTransformAnimation(SceneTransformAnimation anim, SceneHierarchy obj, bool ActiveFromStart);

    void SetSceneBackgroundColor(float red, float green, float blue);


    /// <summary>
    /// ValidateName only checks a name. MakeNameValid returns an adjusted string that a caller can
    /// pass where a valid name is needed.
    /// </summary>
    bool ValidateName(string nameToCheck);
    string MakeNameValid(string name);

    /** @brief checks if an Object or Node is already created in the scene.
    * @retval true if Object/Node is created. 
    */
    bool IsObjectCreated(SceneHierarchy path);


    /** @brief Set the type of the host application, when SB is used as an API.
     *  @param[in] type Enum Defining the host application.
    */

    void SetHostApplicationType(int type);

      /// <summary>
      /// The overloads differ only in the value type, so each field value keeps its own type.
      /// </summary>
      void SetCustomField(SceneHierarchy obj, string fieldName, Vector3 fieldValue);
      void SetCustomField(SceneHierarchy obj, string fieldName, bool fieldValue);
      void SetCustomField(SceneHierarchy obj, string fieldName, string fieldValue);
      void SetCustomField(SceneHierarchy obj, string fieldName, int fieldValue);

      void CreateCustomNode(string clsidString, SceneHierarchy location);
      void CreateEOPHeader();
      void CreateEOZHeader();

      void InitFromNodebag(object nodebag);
      void GetCustomNodeWithPath(object startNode, string nodePath, ref object nodeFound);
      void GetNodeBag(ref object nodebag);

      void SetDistributionFilepath(string filePath);
      void SetMetaData(SceneHierarchy obj, string name, string value);

      /// <summary>
      /// The skeleton and its animation come from two separate COM streams.
      /// </summary>
      void CreateSkeletonFromStream(string name, SceneResourceLocator material, System.Runtime.InteropServices.ComTypes.IStream skeletonStream, SceneHierarchy objFramePath,
          System.Runtime.InteropServices.ComTypes.IStream animationStream);
  }
}
