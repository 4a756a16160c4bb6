/*
 * Tests two file services: FileOpration saving a still as a JPEG, from a video or from a picture,
 * and ProjectManager reading a project file written as XML. The frame grab needs TestFiles.Video,
 * which ffmpeg makes on first use.
 */
using MovieMaker.Infrastructure;
using MovieMaker.Models;
using MovieMaker.ProjectXmlService;
using System.IO;
using Xunit;

namespace MovieMaker.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void FileOprationGrabsAFrameOfAVideoOrAPicture()
        {
            var fileOpration = new FileOpration();
            string frame = TestFiles.NewPath(".jpg");
            string picture = TestFiles.NewPath(".jpg");

            fileOpration.GetCurrentPicture(TestFiles.Video, frame, 1, 160, 120);
            // The JPEG saved above is the source here, which covers the picture case at a smaller
            // 80x60 size.
            fileOpration.GetCurrentPicture(frame, picture, 1, 80, 60);

            Assert.True(File.Exists(frame));
            Assert.True(File.Exists(picture));
        }

        [Fact]
        public void FileOprationLeavesNoPictureOfAMissingSource()
        {
            string target = TestFiles.NewPath(".jpg");
            // A source that doesn't exist must throw IOException without leaving a target file.
            Assert.Throws<IOException>(() => new FileOpration().GetCurrentPicture(TestFiles.NewPath(".mp4"), target, 1, 160, 120));
            Assert.False(File.Exists(target));
        }

        [Fact]
        public void ProjectManagerOpensAProjectFile()
        {
            string file = TestFiles.NewPath(".xml");
            // Element names follow the ProjectModel members, and each Category text must match a
            // MediaType name; the picture clip has no FrameRate.
            File.WriteAllText(file, @"<ProjectModel><_OperationLogs><OperationLog><_videos>
  <ClipModel><RawModel><Category>Videos</Category><PreviewPath>a.mp4</PreviewPath><FrameRate>29.97</FrameRate></RawModel></ClipModel>
  <ClipModel><RawModel><Category>Pictures</Category><PreviewPath>b.jpg</PreviewPath></RawModel></ClipModel>
</_videos></OperationLog></_OperationLogs></ProjectModel>");
            var projectManager = new ProjectManager();

            projectManager.Open(file);

            // Assert.Single checks that there is exactly one operation log and returns it.
            var clips = Assert.Single(projectManager.CurrentProject._OperationLogs)._videos;
            Assert.Equal(2, clips.Count);
            Assert.Equal((MediaType.Videos, "a.mp4", 29.97), (clips[0].RawModel.Category, clips[0].RawModel.PreviewPath, clips[0].RawModel.FrameRate));
            Assert.Equal(MediaType.Pictures, clips[1].RawModel.Category);
        }
    }
}
